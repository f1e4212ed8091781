/*
 * Shows one ranking row of the match stats. Initialize fills it once from a KillInfo: background,
 * rank, name, kills and ship icons. Update starts the victim's explosion clip when the killer is a
 * player or AI and the animator object is active. The coroutine waits one clip length and then
 * clears startedAnim and ExplosionID, which lets Update play the clip again, so the explosion
 * loops.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using PlayFab.ClientModels;
using TMPro;
using System;
using Assets.Scripts;

[RequireComponent(typeof(RawImage))]
public class MatchStatsItem : MonoBehaviour
{
    public Texture2D NormalBackground;
    public Texture2D HighlightedBackground;
    public TMP_Text NameText;
    public TMP_Text KillsText;
    public TMP_Text RankText;
    public RawImage myIcon;
    public Image myIconMask;
    public Image myIconShield;
    public Animator deathExplosionAnimator;

    [HideInInspector]
    public ShipTemplate MyShipInfo;

    /// <summary>
    /// Null until Initialize, which keeps Update idle.
    /// </summary>
    private KillInfo KillInfo;

    bool startedAnim = false;
    /// <summary>
    /// A non-null value blocks Update from starting another play until the coroutine clears it.
    /// </summary>
    string ExplosionID = null;

    public void Awake()
    {
        LogHandler.Log("MatchStatsItem Awake");
    }
    public void Update()
    {
        // The winner's row deactivates the animator object in Initialize, so this never holds for
        // it.
        if (ExplosionID == null && KillInfo != null && Ship.IsShipPlayerOrAI(KillInfo.KillerId) && deathExplosionAnimator.gameObject.activeInHierarchy)
        {
            ExplosionID = KillInfo.VictimDisplayInfo.ShipExplosionKey;
            // A null key is read again next frame, while an empty key leaves ExplosionID non-null
            // and nothing is retried.
            if (!string.IsNullOrEmpty(ExplosionID))
            {
                if (deathExplosionAnimator.isInitialized && deathExplosionAnimator.isActiveAndEnabled && !startedAnim)
                {
                    startedAnim = true;
                    // The default speed applies unless the speed map has an entry for this
                    // explosion key.
                    deathExplosionAnimator.speed = GameParameters.cShipDefaultExplosionSpeed;
                    if (GameParameters.cShipExplosionSpeedMap.ContainsKey(ExplosionID))
                    {
                        deathExplosionAnimator.speed = GameParameters.cShipExplosionSpeedMap[ExplosionID];

                    }

                    // Layer -1 with normalized time 0 restarts the state from its beginning.
                    deathExplosionAnimator.Play(ExplosionID, -1, 0);
                    StartCoroutine(WaitAnimationOverAndLoop());
                }
            }
        }



    }
    private void OnDestroy()
    {
        LogHandler.Log("Closing coroutine WaitAnimationOverAndLoop");
        StopCoroutine(WaitAnimationOverAndLoop());
    }

    IEnumerator WaitAnimationOverAndLoop()
    {
        // Play takes effect at the animator's next update, so the clip is read a frame later.
        yield return null;

        // Grab the length of the current animation clip of the deathExplosionAnimator and store it in AnimationDuration
        float AnimationDuration = deathExplosionAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length;

        //Wait for the explosion animation to end. The length of the animation figures into the duration of the WaitForSeconds method
        yield return new WaitForSeconds(AnimationDuration);
        // Clearing both flags re-arms Update, so a 1.2 second clip replays about every 1.2 seconds
        // plus a frame.
        startedAnim = false;
        ExplosionID = null;
    }

    public void Initialize(int rank, KillInfo killInfo)
    {
        // Each item is meant to be initialized exactly once, with a non-null kill record.
        LogHandler.Assert(KillInfo == null, " Bad kill initialized twice");
        LogHandler.Assert(killInfo != null," Bad kill info");
        // if we are the victim, set highlighted texture.
        KillInfo = killInfo;
        // Only the row whose victim is the local player's ship gets the highlighted background.
        GetComponent<RawImage>().texture = (this.KillInfo.VictimId == GameController.instance.PlayerShipID ? HighlightedBackground : NormalBackground);
        MyShipInfo = killInfo.VictimDisplayInfo;

        // A failed lookup, such as a missing name or asset key, is logged, and the fields after it
        // keep their prefab values.
        try
        {
            RankText.text = rank.ToString();
            // Player names are indexed by the victim's ship id.
            NameText.text = GameController.instance.PlayerNames[KillInfo.VictimId];
            KillsText.text = $"Kills: {KillInfo.VictimKills}";
            myIcon.texture = AssetLabeler.instance.ShipTextureLabelsDict[MyShipInfo.ShipSkinKey];
            myIconMask.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[MyShipInfo.ShipTypeKey];
            myIconShield.sprite = AssetLabeler.instance.ShieldSpriteLabelsDict[MyShipInfo.ShipTypeKey];
        }
        catch (Exception e)
        {
            LogHandler.LogError($"Error in MyShipInfo  {e} VictimId {KillInfo.VictimId} Name: {NameText.text} ShipSkinKey {MyShipInfo.ShipSkinKey} ShipTypeKey: {MyShipInfo.ShipTypeKey} ShipTypeKey: {MyShipInfo.ShipTypeKey}  ");
        }

        // The winner has no death to show, so its explosion animator is switched off.
        if (GameController.instance.WinnerId == killInfo.VictimId)
        {
            LogHandler.LogWarning($"Shutting off winner's killer death explosion ");

            deathExplosionAnimator.gameObject.SetActive(false);
        }

        LogHandler.Assert(deathExplosionAnimator != null && deathExplosionAnimator.enabled, "deathExplosionAnimator null");

    }

}
