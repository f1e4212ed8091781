/*
 * Builds the rewards screen from the player's lifetime kill and win statistics, fetched through
 * ControlCenter. When the player is logged in, OnEnable calls Reset, which clears the screen flag,
 * requests stats and resets each item. The request callback stores kills and wins in
 * PersistentData.LifetimeStats and sets the shared LifetimeStatsValid flag. Update polls that flag
 * and runs SetupRewardsScreen once per Reset. Static helpers turn a lifetime stat into a reward
 * level by walking ascending trigger arrays, and the same levels decide which kill and win tiers
 * appear unlocked.
 */
using UnityEngine;
using static LeaderboardHandler;
using Assets.Scripts;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;

public class RewardsHandler : MonoBehaviour
{
    public Color EarnedColor;
    public Color FullSegmentColor;
    public Color PartialSegmentColor;
    public Color KillsLifeColor;
    public Color WinsLifeColor;
    /// <summary>
    /// Ten items are expected: indices 0 to 4 show kill tiers with skin sprites, 5 to 9 win tiers
    /// with ship sprites.
    /// </summary>
    public RewardsItem[] RewardItems;
    public Sprite[] RewardKillBadgesLocked;
    public Sprite[] RewardKillBadgesUnlocked;
    public Sprite[] RewardWinsBadgesLocked;
    public Sprite[] RewardWinsBadgesUnlocked;
    public Sprite[] RewardWinsSkins;
    public Sprite[] RewardWinsShips;

    /// <summary>
    /// Static, so every handler and RequestCurrentStats share these flags; each handler's Awake
    /// clears both.
    /// </summary>
    [HideInInspector]
    public static bool GetStatsInProgress { get; private set; }
    [HideInInspector]
    public static bool LifetimeStatsValid { get; private set; }

    bool ScreenSetup = false;   // flag for Update to run once

    void Awake()
    {
        LogHandler.LogWarning("RewardHandler Awake()");
        GetStatsInProgress = false;
        LifetimeStatsValid = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        LogHandler.LogWarning("RewardHandler Start()");
        ScreenSetup = false;
    }

	private void OnEnable()
    {
        LogHandler.LogWarning($"RewardsHandler OnEnable() IsPlayerLoggedIn: {ControlCenter.IsPlayerLoggedIn}");

        // With no logged-in player nothing is requested, so the screen stays unset until a later
        // enable.
        if (ControlCenter.IsPlayerLoggedIn)
        {
            Reset();
        }
    }

    void Update()
    {
        // Polls the flag set by the stats callback, so the screen is built on the first frame
        // after valid stats arrive.
        if (!ScreenSetup && LifetimeStatsValid)
        {
            LogHandler.LogWarning("Setting rewards handler screen");
            SetupRewardsScreen();
            ScreenSetup = true;
        }
    }

    void Reset()
    {
        LogHandler.LogWarning("Resetting all items in Rewards menu");
        ScreenSetup = false;

        // This request is skipped if one is already in flight; that one's result sets up the
        // screen.
        RequestCurrentStats();

        // Items are reset right after the request starts; Update fills them in once stats are
        // valid.
        foreach (RewardsItem item in RewardItems)
        {
            item.Reset();
        }
    }

    void SetupRewardsScreen()
    {
        // Both loops index RewardItems up to 9 and the trigger, badge, skin and ship arrays up to
        // 4, so each needs that many entries.
        LogHandler.Assert(this.RewardItems.Length == 10, "RewardsItems array needs to be 10 entries");

        if (LifetimeStatsValid)
        {

            // Passing -1 selects the local player's stats; a level of -1 means no tier reached, so
            // every panel stays locked.
            int rewardLevelKill = GetPlayerRewardLevelKills(-1);
            int rewardLevelWins = GetPlayerRewardLevelWins(-1);
            // Item1 holds lifetime kills and Item2 lifetime wins, as filled by
            // RequestCurrentStats.
            int lifetimeWinStat = PersistentData.LifetimeStats.Item2;
            int lifetimeKillStat = PersistentData.LifetimeStats.Item1;

            // Skins
            for (int i = 0; i < 5; i++)
            {
                int statsIndex = i;

                // The first tier counts from zero; nextTrigger, int.MaxValue past the last tier,
                // feeds only the log line below.
                int previousTrigger = (statsIndex > 0) ? GameParameters.cRewardSkinsTrigger[statsIndex - 1] : 0;
                int trigger = GameParameters.cRewardSkinsTrigger[statsIndex];
                int nextTrigger = (statsIndex + 1 < GameParameters.cRewardSkinsTrigger.Length) ? GameParameters.cRewardSkinsTrigger[statsIndex + 1] : int.MaxValue;
                int lifetime = lifetimeKillStat;

                // A tier is unlocked up to and including the reward level: with triggers 10, 50,
                // 100, 250, 500 and 70 kills the level is 1, so panels 0 and 1 unlock.
                bool isUnlocked = rewardLevelKill >= statsIndex;

                // Panel #1
                RewardItems[i].TriggerAmount.text = trigger.ToString("N0");
                RewardItems[i].TriggerAmount.color = isUnlocked ? EarnedColor : Color.white;
                RewardItems[i].MyBadge.sprite = isUnlocked ? RewardKillBadgesUnlocked[statsIndex] : RewardKillBadgesLocked[statsIndex];
                RewardItems[i].ContainerUnlocked.gameObject.SetActive(isUnlocked);
                RewardItems[i].ContainerLocked.gameObject.SetActive(!isUnlocked);

                // Panel #2
                if (isUnlocked)
                {
                    RewardItems[i].IconUnlocked.sprite = RewardWinsSkins[statsIndex];
                }
                else
                {
                    RewardItems[i].IconLocked.sprite = RewardWinsSkins[statsIndex];
                }

                // Panel #2
                RewardItems[i].myLifetimeDisplay.text = string.Empty;
                Image mySegment = RewardItems[i].mySegment;

                // Unlocked tiers show a full bar. A locked tier gets a partial bar only when the
                // stat is above zero and past the previous trigger: with 70 kills, panel 2 (50 to
                // 100) shows one and panel 3 (from 100) is hidden.
                if (isUnlocked)
                {
                    // All Earned bars
                    mySegment.color = FullSegmentColor;
                    mySegment.gameObject.SetActive(true);
                }
                else
                {
                    // Detect a partial Bar then snap if nesesary
                    if (lifetime > previousTrigger && lifetime > 0)
                    {
                        mySegment.color = PartialSegmentColor;
                        mySegment.gameObject.SetActive(true);

                        int segmentLengthInKills = trigger - previousTrigger;
                        int earnedSegmentInKills = lifetime - previousTrigger;

                        // 70 kills in the 50 to 100 tier give 20 / 50 = 0.4, so the bar keeps 40
                        // percent of its current width and its full height.
                        float percentEarnedThisSeg = (float)earnedSegmentInKills / (float)segmentLengthInKills;

                        LogHandler.LogWarning($"Seg: {statsIndex} previousTrigger: {previousTrigger} trigger: {trigger} nextTrigger: {nextTrigger}  lifetime: {lifetime} segLength: {segmentLengthInKills} earnedSeg: {earnedSegmentInKills}  percentEarnedThisSeg: {percentEarnedThisSeg}");

                        // Use the size to clip the segment
                        mySegment.rectTransform.sizeDelta *= new Vector2(percentEarnedThisSeg, 1);

                        // Numeric for bar
                        RewardItems[i].myLifetimeDisplay.text = lifetime.ToString("N0");
                        RewardItems[i].myLifetimeDisplay.color = KillsLifeColor;
                    }
                    else
                    {
                        // At start or  before
                        mySegment.gameObject.SetActive(false); // Not needed
                    }
                }
            } // end for loop


            // Wins
            // Ships
            // The same container
            for (int i = 5; i < 10; i++)
            {
                // Maps items 5 to 9 onto win tiers 0 to 4, mirroring the kill loop with win
                // triggers, ship sprites and WinsLifeColor.
                int panelIndex = i - 5;

                int previousTrigger = (panelIndex > 0) ? GameParameters.cRewardShipsTrigger[panelIndex - 1] : 0;
                int trigger = GameParameters.cRewardShipsTrigger[panelIndex];
                int nextTrigger = (panelIndex + 1 < GameParameters.cRewardShipsTrigger.Length) ? GameParameters.cRewardShipsTrigger[panelIndex + 1] : int.MaxValue;
                int lifetime = lifetimeWinStat;

                bool isUnlocked = rewardLevelWins >= panelIndex;

                // Panel #1
                RewardItems[i].TriggerAmount.text = trigger.ToString("N0");
                RewardItems[i].TriggerAmount.color = isUnlocked ? EarnedColor : Color.white;
                RewardItems[i].MyBadge.sprite = isUnlocked ? RewardWinsBadgesUnlocked[panelIndex] : RewardWinsBadgesLocked[panelIndex];
                RewardItems[i].ContainerUnlocked.gameObject.SetActive(isUnlocked);
                RewardItems[i].ContainerLocked.gameObject.SetActive(!isUnlocked);

                if (isUnlocked)
                {
                    RewardItems[i].IconUnlocked.sprite = RewardWinsShips[panelIndex];
                }
                else
                {
                    RewardItems[i].IconLocked.sprite = RewardWinsShips[panelIndex];
                }


                // Container #2
                RewardItems[i].myLifetimeDisplay.text = string.Empty;
                Image mySegment = RewardItems[i].mySegment;

                if (isUnlocked)
                {
                    // All Earned bars
                    mySegment.color = FullSegmentColor;
                    mySegment.gameObject.SetActive(true);
                }
                else
                {
                    // Detect a partial Bar then snap if nesesary
                    if (lifetime > previousTrigger && lifetime > 0)
                    {
                        mySegment.color = PartialSegmentColor;
                        mySegment.gameObject.SetActive(true);

                        int segmentLengthInWins = trigger - previousTrigger;
                        int earnedSegmentInWins = lifetime - previousTrigger;

                        // With win triggers 1, 5, 10 and 7 wins, tier 2 spans 5 to 10 and gets 2 /
                        // 5 = 0.4 of the bar.
                        float percentEarnedThisSeg = (float)earnedSegmentInWins / (float)segmentLengthInWins;

                        // Use the size to clip the segment
                        mySegment.rectTransform.sizeDelta *= new Vector2(percentEarnedThisSeg, 1);
                        LogHandler.LogWarning($"Seg: {panelIndex}  lifetime: {lifetime} segLength: {segmentLengthInWins} earnedSeg: {earnedSegmentInWins}  percentEarnedThisSeg: {percentEarnedThisSeg}");

                        // Numeric for bar
                        RewardItems[i].myLifetimeDisplay.text = lifetime.ToString("N0");
                        RewardItems[i].myLifetimeDisplay.color = WinsLifeColor;
                    }
                    else
                    {
                        // At start or  before
                        mySegment.gameObject.SetActive(false); // Not needed
                    }
                }
            } // end for loop
        }
    }

    /// <summary>
    /// Only marks the stats stale; nothing is fetched, so screens wait until RequestCurrentStats
    /// succeeds again.
    /// </summary>
    public static void ResetLifetimeStats()
    {
        LogHandler.LogWarning(" ResetCurrentStats()");
        LifetimeStatsValid = false;
    }

    /// <summary>
    /// Counts the win triggers the stat meets or exceeds, minus one, which assumes ascending
    /// triggers. With 1, 5, 10, 25, 50: 7 wins stop at index 2 and return 1, 0 wins return -1, and
    /// 60 wins return 4.
    /// </summary>
    public static int GetPlayerRewardLevelWins(int playerId)
	{
        int[] rewardTriggers = GameParameters.cRewardShipsTrigger;

        int index;
        int myCurrentLifetimeStat = -1;
        // A negative id reads the local player's saved stats; any other id indexes
        // GameController.instance.LifetimeStats.
        if (playerId < 0)
		{
            myCurrentLifetimeStat = PersistentData.LifetimeStats.Item2;
		}
		else
		{
            myCurrentLifetimeStat = GameController.instance.LifetimeStats[playerId].Item2;
		}
        for (index = 0; index < rewardTriggers.Length;)
        {
            if (myCurrentLifetimeStat < rewardTriggers[index])
            {
                break;
            }
            index++;
        }

        return index-1;
    }

    /// <summary>
    /// Same walk as the wins version, but over kill triggers and Item1.
    /// </summary>
    public static int GetPlayerRewardLevelKills(int playerId)
    {
        // To calculate which state (0-4) the player is in based on reward stats
        int[] rewardTriggers = GameParameters.cRewardSkinsTrigger;
        int myCurrentLifetimeStat; 
        if (playerId < 0)
        {
            myCurrentLifetimeStat = PersistentData.LifetimeStats.Item1;
        }
        else
        {
            myCurrentLifetimeStat = GameController.instance.LifetimeStats[playerId].Item1;
        }


        int index;
        for (index = 0; index < rewardTriggers.Length;)
        {
            if (myCurrentLifetimeStat < rewardTriggers[index])
            {
                break;
            }
            index++;
        }

        return index-1;
    }

    public static void RequestCurrentStats()
    {
        LogHandler.LogWarning("Requesting current player reward statistics");
        // Only one request is in flight at a time, and LifetimeStatsValid stays false until its
        // callback decides.
        if (!GetStatsInProgress)
        {
            GetStatsInProgress = true;
            LifetimeStatsValid = false;
            ControlCenter.instance.GetPlayerStatistic(
               (result) =>
               {
                   LogHandler.Log("Received player statistics");

                   foreach (var stat in result.Statistics)     // info
                   {
                       LogHandler.Log($"Received player reward stat {stat.StatisticName}: {stat.Value}");
                   }

                   // Only the kill and win statistics are kept; a stat missing from the result
                   // leaves its earlier value in place.
                   foreach (var stat in result.Statistics)     // info
                   {
                       if (stat.StatisticName == KillStatisticName)
                       {
                           PersistentData.LifetimeStats.Item1 = stat.Value;
                           LogHandler.Log($"RequestCurrentStats LifetimeKills: {stat.Value} ");
                       }
                       else if (stat.StatisticName == WinStatisticName)
                       {
                           PersistentData.LifetimeStats.Item2 = stat.Value;
                           LogHandler.Log($"RequestCurrentStats LifetimeWins: {stat.Value} ");
                       }
                   }

                   GetStatsInProgress = false;
                   // A negative kill or win value leaves the flag false, so Update never builds
                   // the screen from it.
                   LifetimeStatsValid = PersistentData.LifetimeStats.Item1 >= 0 && PersistentData.LifetimeStats.Item2 >= 0;
                   if (!LifetimeStatsValid)
                   {
                       LogHandler.LogError($"GetPlayerStatistic reward failed with bad stat. kills: {PersistentData.LifetimeStats.Item1} wins: {PersistentData.LifetimeStats.Item2} ");
                   }
                   return;
               },
               (error) =>
               {
                   // The flag is cleared before retrying, or the guard would skip the new request;
                   // the retry is sent at once.
                   GetStatsInProgress = false;
                   LogHandler.LogError("GetPlayerStatistic reward failed retrying. " + error.GenerateErrorReport());
                   RequestCurrentStats();   // retry
                   return;
               }
            );
        }
    }

}
