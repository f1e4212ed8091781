using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using TMPro;

public class PlayerMatchLog
{
    public string PlayerID { get; set; }
    public string PlayerName { get; set; }
    public string PlayFabBuildName { get; set; }
    public int Kills { get; set; }
    public bool Winner { get; set; }
}

/// <summary>
/// End-of-match screen: ranks ships in kill-history order, shows how the player died, and keeps
/// looping the killer's explosion.
/// </summary>
public class MatchStatsHandler : MonoBehaviour
{
    #region UI
    [Header("Info Parent References")]
    public GameObject DeathInfoParent;
    public GameObject VictoryInfoParent;

    [Header("Rankings References")]
    public GameObject ItemPrefab;
    public Transform RanksParent;

    [Header("Death Message References")]
    public TMP_Text DeathMessageText;
    public TMP_Text GameTimeText;
    public RawImage VictimIcon;
    public Image VictimIconMask;
    public Image CauseOfDeathImage;
    public Animator CauseOfDeathAnimator;
    public RawImage KillerIcon;
    public Image KillerIconMask;

    [Header("Child References")]
    public GameObject StatsCloseButton;
    #endregion
    [HideInInspector] public bool StatsLoaded;

    [HideInInspector]
    public ShipTemplate VictimShipTemplate;

    [HideInInspector]
    public ShipTemplate KillerShipTemplate;

    KillInfo playerKillInfo;
    private bool _startedAnim;
    private int _lastKillHistorySize;

    string ExplosionID = null;
    

    public void Awake()
    {
        LogHandler.Log("MatchStatsHandler Awake");
    }

    public void Update()
    {
        // Only the killer's explosion clip is played here; when it finishes the flag resets, so
        // the clip plays again.
        if (StatsLoaded && playerKillInfo != null && playerKillInfo.KillerDisplayInfo != null)
        {
            ExplosionID = playerKillInfo.KillerDisplayInfo.ShipExplosionKey;
            if (playerKillInfo.KillerId >= 0)
            {
                if (CauseOfDeathAnimator.isInitialized && CauseOfDeathAnimator.isActiveAndEnabled && !_startedAnim)
                {
                    CauseOfDeathAnimator.speed = GameParameters.cShipDefaultExplosionSpeed;
                    if (GameParameters.cShipExplosionSpeedMap.ContainsKey(ExplosionID))
                    {
                        CauseOfDeathAnimator.speed = GameParameters.cShipExplosionSpeedMap[ExplosionID];
                    }
                    CauseOfDeathAnimator.Play(ExplosionID, -1, 0);  // Play the death animation clip
                    _startedAnim = true;
                    StartCoroutine(WaitAnimationOverAndLoop());     // Check to find out when it's done so that it can be restarted.
                }
            }
        }


        // If the player was alive when stats loaded but has since died, the whole screen is
        // rebuilt so their death can appear.
        if (StatsLoaded && playerKillInfo == null && !GameController.instance.myPlayerAlive)
        {
            LogHandler.LogWarning("Player wasn't dead when rank screen was opened. Reinitializing it");
            InitializeMatchStats();
        }

        // get the kill history off of the game controller
        List<KillInfo> history = GameController.instance.KillHistory;

        // we need to revise our rankings
        if (StatsLoaded && history.Count > _lastKillHistorySize)
        {
            for (int i = 0; i < (history.Count - _lastKillHistorySize); i++)
            {
                // Placement counts down as in InitializeMatchStats; with a baseline of 5 and 7
                // entries, the new rows get 2 and 1.
                InsertKillItem(history[_lastKillHistorySize + i], history.Count - _lastKillHistorySize - i);
            }
            _lastKillHistorySize = history.Count;
        }

    }

    public void DisableCloseButton()
    {
        StatsCloseButton.SetActive(false);
    }

    IEnumerator WaitAnimationOverAndLoop()
    {
        // Play takes effect at the animator's next update, so the clip is read a frame later.
        yield return null;

        // Grab the length of the current animation clip of the CauseOfDeathAnimator and store it in AnimationDuration
        float AnimationDuration = CauseOfDeathAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length;

        //Wait for the CauseOfDeathImage animation to end. The length of the animation figures into the duration of the WaitForSeconds method
        yield return new WaitForSeconds(AnimationDuration);
        _startedAnim = false;
    }

    public void SetVictoryOrDefeatPanel(bool isVictory)
    {
        LogHandler.LogWarning($"SetVictoryOrDefeatPanel: {isVictory}");

        DeathInfoParent.SetActive(!isVictory);
        VictoryInfoParent.SetActive(isVictory);
    }

    void OnDestroy() // OnDestroy triggers when the game moves on from Match Stats 
    {
        LogHandler.Log("Closing coroutine WaitAnimationOverAndLoop");
        // Passes a fresh enumerator rather than the running one, so the running coroutine is not
        // the one named here.
        StopCoroutine(WaitAnimationOverAndLoop());
    }



    public void InitializeMatchStats()
    {
        LogHandler.Assert(true, " Must be client");

        List<KillInfo> history = GameController.instance.KillHistory;
        // This becomes the baseline for Update, so only kills after this point are added there.
        _lastKillHistorySize = history.Count;


        // Reset
        StopCoroutine(WaitAnimationOverAndLoop());
        _startedAnim = false;

        // Clear
        playerKillInfo = null;
        StatsLoaded = false;

        LogHandler.Log($"InitializeMatchStats() history.Count: {history.Count}");

        if (RanksParent == null)
        {
            LogHandler.LogError("InitializeMatchStats() RanksParent is null!");
            return;
        }

        foreach (Transform child in RanksParent)
        {
            Destroy(child.gameObject);
        }

        // Setup the leaderboard data
        for (int i = 0; i < history.Count; i++)
        {
            // the order of KillInfo's tells us where to place it
            InsertKillItem(history[i], history.Count - i);
        }



        if (playerKillInfo != null)
        {
            DeathMessageText.text = playerKillInfo.KillerDeathMessage;
            if (playerKillInfo.KillerDisplayInfo != null)
            {

                VictimShipTemplate = playerKillInfo.VictimDisplayInfo;
                KillerShipTemplate = playerKillInfo.KillerDisplayInfo;
                LogHandler.LogWarning($"Setting player's cause of death: {KillerShipTemplate.ShipExplosionKey} from {KillerShipTemplate.ShipTypeKey}");

                // The dictionaries are indexed directly, so a key they lack throws and the icons
                // stay unset.
                VictimIconMask.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[VictimShipTemplate.ShipTypeKey];
                KillerIconMask.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[KillerShipTemplate.ShipTypeKey];
                VictimIcon.texture = AssetLabeler.instance.ShipTextureLabelsDict[VictimShipTemplate.ShipSkinKey];
                KillerIcon.texture = AssetLabeler.instance.ShipTextureLabelsDict[KillerShipTemplate.ShipSkinKey];
            }
            else if(GameController.instance.WinnerId != GameController.instance.PlayerShipID && playerKillInfo.KillerId >= 0)
            {
                LogHandler.LogError("playerKillInfo.KillerDisplayInfo  is null. playerKillInfo.KillerDeathMessage " + playerKillInfo.KillerDeathMessage);
            }
        }
        LogHandler.Log("Stats loaded MatchStasHandler");
        StatsLoaded = true;
    }

    void InsertKillItem(KillInfo info, int placement)
    {
        // Remembers the row for the player's own death, which drives the death message and the
        // explosion.
        if (info.VictimId == GameController.instance.PlayerShipID)
        {
            // we do back flips when this is null and a new match is created
            LogHandler.Assert(playerKillInfo == null, "We are in the list more than once {i} ");
            LogHandler.LogWarning($"We are in the history list at {placement} the killer id {info.KillerId} ");
            playerKillInfo = info;
        }


        // While no winner exists (-1), the rank moves down by the ships still alive; for placement
        // 1 with 3 alive it shows 4.
        int rank = placement + (GameController.instance.WinnerId == -1 ? GameController.instance.ShipsAlive : 0);


        GameObject item = Instantiate(ItemPrefab, RanksParent);// Instatiate a leaderboard item prefab
        // Index 0 puts each new row at the top of the list.
        item.transform.SetSiblingIndex(0);
        MatchStatsItem matchStatsItem = item.GetComponent<MatchStatsItem>();
        if(matchStatsItem == null)
        {
            LogHandler.LogError($"Unable to find the matchStatsItem id {placement}");
            return;
        }
        matchStatsItem.Initialize(rank, info);

    }

}
