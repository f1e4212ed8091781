/*
 * Runs the leaderboard panel. Each time the panel is enabled it posts analytics events, refreshes
 * the stat label, asks ControlCenter for the kill and win leaderboards, and shows either the
 * player's pinned row or a signup prompt, depending on login state. Each result given to
 * UpdateLeaderboardFromResult rebuilds the matching list and caches the local player's entry under
 * that statistic's name. GetSelectedStatistic reads which list container is active, and
 * UpdateStatText uses it to decide which cached entry fills the pinned row, so the pinned row
 * shows nothing new until a result for the selected statistic has been cached.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using TMPro;
using Assets.Scripts;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

public class LeaderboardHandler : MonoBehaviour
{
    #region static

    /// <summary>
    /// Static reference set in Awake; each Awake overwrites it, so it points at the most recently
    /// awoken instance.
    /// </summary>
    public static LeaderboardHandler leaderboardHandler;
    /// <summary>
    /// Both names are looked up through StatisticHandler on every access, and
    /// UpdateLeaderboardFromResult matches result statistics against them by string equality.
    /// </summary>
    public static string WinStatisticName
    {
        get => StatisticHandler.GetStatName(StatisticHandler.StatisticEnums.LifeTimeWins);
    }
    public static string KillStatisticName
    {
        get => StatisticHandler.GetStatName(StatisticHandler.StatisticEnums.LifetTimeKills);
    }
    #endregion


    #region UI

    public GameObject LeaderboardObjectPrefab;
    public TMP_Text StatText;
    /// <summary>
    /// Holds the kill rows; wLayoutGroupParent holds the win rows, and whether that one is active
    /// decides the selected statistic.
    /// </summary>
    public GameObject kLayoutGroupParent;

    [Header("Tournament wins References")]
    public GameObject wLayoutGroupParent;

    [Space]
    public GameObject SignupText;
    public LeaderboardItem PlayerLeaderboardEntry;
    public GameObject PlayerRanking;
    public Sprite LeaderboardHighlightedBackground;
    public Sprite LeaderboardBackground;
    #endregion
    /// <summary>
    /// Static, so the count survives re-enables and new instances; the reopened event fires only
    /// when it reaches exactly 2, so the third opening (count 3) posts nothing.
    /// </summary>
    private static int LeaderBoardOpenCount = 0;

    public void Awake()
    {
        leaderboardHandler = this;
    }
    string CurrentPlayerPlayfabId()
    {
        return ControlCenter.CurrentPlayerPlayfabId();
    }
    void OnEnable()
    {
        ControlCenter.instance.PostCustomTitleEvent("leaderboard_opened", "PlayerId", CurrentPlayerPlayfabId());

        if (++LeaderBoardOpenCount == 2)
        {
            ControlCenter.instance.PostCustomTitleEvent("leaderboard_reopened", "PlayerId", CurrentPlayerPlayfabId());
        }


        UpdateStatText();

        // Only requests both statistics; the list rows themselves are built in
        // UpdateLeaderboardFromResult, not here.
        ControlCenter.instance.GetLeaderboardData(new string[] { KillStatisticName, WinStatisticName });

        RawImage PlayerRankingImage = PlayerRanking.GetComponent<RawImage>();
        RawImage PlayerEntryImage = PlayerLeaderboardEntry.GetComponent<RawImage>();
        // When logged in, the pinned row and highlighted ranking background are shown and the
        // entry's own RawImage is disabled; otherwise the row is hidden, the signup text shown and
        // the plain background used.
        if (ControlCenter.IsPlayerLoggedIn)
        {
            PlayerLeaderboardEntry.gameObject.SetActive(true);
            SignupText.SetActive(false);
            PlayerRankingImage.texture = LeaderboardHighlightedBackground.texture;
            PlayerRankingImage.SetNativeSize();
            PlayerEntryImage.enabled = false;
        }
        else
        {
            PlayerLeaderboardEntry.gameObject.SetActive(false);
            SignupText.SetActive(true);
            PlayerRankingImage.texture = LeaderboardBackground.texture;
            PlayerRankingImage.SetNativeSize();
        }
    }

    /// <summary>
    /// Keyed by statistic name with room for the two statistics; each value is the local player's
    /// latest entry for that statistic.
    /// </summary>
    Dictionary<string, PlayFab.ClientModels.PlayerLeaderboardEntry> PlayerLeaderboardEntries = new Dictionary<string, PlayFab.ClientModels.PlayerLeaderboardEntry>(2);

    public void UpdateLeaderboardFromResult(GetLeaderboardResult data, string statistic)
    {
        // A statistic that matches neither name leaves layoutParent null, logs an error and
        // returns with both lists untouched.
        GameObject layoutParent = null;
        if (statistic == KillStatisticName)
        {
            layoutParent = kLayoutGroupParent;
        }
        else if (statistic == WinStatisticName)
        {
            layoutParent = wLayoutGroupParent;
        }

        if(layoutParent == null)
        {
            LogHandler.LogError(" Got request to update leaderboard that isn't implemented.");
            return;
        }
        // Existing rows are removed before rebuilding so repeated results for one statistic don't
        // stack.
        foreach (Transform child in layoutParent.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (PlayFab.ClientModels.PlayerLeaderboardEntry entry in data.Leaderboard)
        {
            // The local player is matched against PersistentData.MyPlayerPlayfabID; their entry is
            // cached and still gets a normal row below.
            if (entry.PlayFabId == Assets.Scripts.PersistentData.MyPlayerPlayfabID)
            {
                // Every result replaces the stored entry; the pinned player row shows the selected
                // tab's statistic.
                if (PlayerLeaderboardEntries.ContainsKey(statistic))
                {
                    PlayerLeaderboardEntries[statistic] = entry;
                }
                else
                {
                    PlayerLeaderboardEntries.Add(statistic, entry);
                }
                // The pinned row is refreshed immediately only for the visible statistic; the
                // other one stays cached until UpdateStatText runs after a tab change.
                if (statistic == GetSelectedStatistic())
                {
                    LogHandler.Log("Setting up player leaderboard statistics for " + statistic);
                    UpdatePlayerEntry(statistic);
                }
            }

            GameObject leaderboardEntry = Instantiate(LeaderboardObjectPrefab, layoutParent.transform);

            // Position is zero-based, so position 0 is shown as rank 1.
            leaderboardEntry.GetComponent<LeaderboardItem>().SetupItem(entry.Position + 1, entry.DisplayName, entry.StatValue, entry.PlayFabId, entry.Profile.AvatarUrl);
        }
    }

    /// <summary>
    /// The wins container active in the hierarchy means Wins; any other state, including both
    /// containers inactive, falls back to kills.
    /// </summary>
    string GetSelectedStatistic()
    {
        if (wLayoutGroupParent.activeInHierarchy)
        {
            return WinStatisticName;
        }
        return KillStatisticName;
    }
    public void UpdateStatText()
    {
        Toggle selectedTab = GetComponentsInChildren<Toggle>().FirstOrDefault(n => n.isOn);
        if (StatText != null && selectedTab != null)
        {
            // The label comes from the title suffix: a title ending in "Wins" gives "Wins",
            // anything else "Eliminations"; it is skipped if StatText is unset or no toggle is on.
            StatText.text = selectedTab.GetComponent<TabHandler>().TitleOfTab.EndsWith("Wins") ? "Wins" : "Eliminations";
        }
        // Without a cached entry for the selected statistic the pinned row keeps whatever it
        // showed before.
        if (PlayerLeaderboardEntries.ContainsKey(GetSelectedStatistic()))
        {
            UpdatePlayerEntry(GetSelectedStatistic());
        }
    }

    /// <summary>
    /// Precondition: an entry for the statistic is cached; its position is shifted by one the same
    /// way as the list rows.
    /// </summary>
    void UpdatePlayerEntry(string statistic)
    {
        LogHandler.Assert(PlayerLeaderboardEntries.ContainsKey(statistic));


        PlayFab.ClientModels.PlayerLeaderboardEntry entry = PlayerLeaderboardEntries[statistic];
        LogHandler.Log($"Player {entry.DisplayName}  {statistic} is {entry.StatValue}");
        PlayerLeaderboardEntry.SetupItem(entry.Position + 1, entry.DisplayName, entry.StatValue, entry.PlayFabId, entry.Profile.AvatarUrl);
    }
}
