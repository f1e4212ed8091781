/*
 * Collects per-player statistic increments during a match in memory and hands each player's
 * pending totals to ControlCenter in one batch. IncrementPlayerStat skips invalid, empty and guest
 * IDs, then adds the amount to a per-player dictionary keyed by statistic number.
 * WriteAllPLayerStats walks every player slot and passes on any non-empty dictionary, then drops
 * it. GetStatName maps a statistic number to its display text.
 */
using Assets.Scripts;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatisticHandler
{
    /// <summary>
    /// The enum values index StatisticNames, so the order of both must match. MustBeLastenum, at
    /// 20, has no name entry and GetStatName's assert rejects it.
    /// </summary>
    public enum StatisticEnums
    {
        None,
        LifeTimeWins,
        LifetTimeKills,
        TotalDamageDealtTimes10,
        TotalDamageReceivedTimes10,
        TotalDeaths,
        MonoBlasterKills,
        TriBlasterKills,
        BountyKills,
        FreighterKills,
        CollisionKills,
        KillAssists,
        AsteroidsDestroyed,
        DailyConsecutiveLogins,
        TotalGamesPlayed,
        SecondsPlayed,
        Top10s,
        Top3s,
        TotalTimeCloakedSeconds,
        ClashForCashWins,
        MustBeLastenum,
    }

    static readonly string[] StatisticNames = { "",
        "Lifetime Wins",
        "Lifetime Kills",
        "Total Damage Dealt Times 10",
        "Total Damage Received Times 10",
        "Total Deaths",
        "Mono Blaster Kills",
        "Tri Blaster Kills",
        "Bounty Kills",
        "Freighter Kills",
        "Collision Kills",
        "Kill Assists",
        "Asteroids Destroyed",
        "Daily Consecutive Logins",
        "Total Games Played",
        "Seconds Played",
        "Top 10s",
        "Top 3s",
        "Total Time Cloaked Seconds",
        "Clash For Cash Wins",
    };

    /// <summary>
    /// One slot per player, created on first use. Each dictionary maps a statistic number to its
    /// pending total and is set to null once it has been written.
    /// </summary>
    static Dictionary<int, int>[] PlayersChangedStats = null;


    /// <summary>
    /// Set while WriteAllPLayerStats runs; an increment during that time triggers the assert below.
    /// </summary>
    static bool WriteAllInProgress = false;
    
    public static void IncrementPlayerStat(int playerId, StatisticEnums statEnum, int amount)
    {

        // Out-of-range IDs get null without the array being indexed; null, empty or guest-prefixed
        // IDs are then skipped.
        string PlayfabID = (playerId < 0 || playerId >= GameParameters.MaxPlayerShips) ? null : GameController.instance.PlayerPlayfabIDs[playerId];
        if ((playerId < 0 || playerId >= GameParameters.MaxPlayerShips)
            || string.IsNullOrEmpty(PlayfabID)
            || PlayfabID.StartsWith(ControlCenter.GuestPlayerPlayfabPrefix)
            )
        {
            LogHandler.Log($"Skiping IncrementPlayerStat {playerId} stat: {statEnum} amount: {amount} " );
            return;
        }

        LogHandler.Assert(WriteAllInProgress == false, "Write all player stats in progress, may be data loss");

        if (PlayersChangedStats == null)
        {
            LogHandler.LogWarning($"Creating PlayersChangedStats dictionary for {GameParameters.MaxPlayerShips} players");
            PlayersChangedStats = new Dictionary<int, int>[GameParameters.MaxPlayerShips] ;
        }
        LogHandler.Assert(playerId >= 0 && playerId < PlayersChangedStats.Length);

        if (PlayersChangedStats[playerId] == null)
        {
            LogHandler.LogWarning($"Creating PlayersChangedStats dictionary for playerId: {playerId}");
            PlayersChangedStats[playerId] = new Dictionary<int, int>();
        }

        Dictionary<int, int> changedStats = PlayersChangedStats[playerId];

        // Amounts accumulate, so increments of 3 and then 5 leave a pending value of 8.
        if(changedStats.TryGetValue((int)statEnum, out int pendingAmount))
        {
            changedStats[(int)statEnum] = pendingAmount + amount;
            LogHandler.Log($"LogStat playerId: {playerId} Statistic: {statEnum} for {amount} now: {pendingAmount + amount}");
        }
        else
        {
            changedStats.Add((int)statEnum, amount);
            LogHandler.Log($"LogStat playerId: {playerId} Statistic: {statEnum} for {amount}");
        }
    }

    public static void WriteAllPLayerStats()
    {
        LogHandler.LogWarning($"WriteAllPLayerStats {GameParameters.MaxPlayerShips} WriteAllInProgress: {WriteAllInProgress}");
        // A call made while a write is in progress is ignored.
        if (WriteAllInProgress == false)
        {
            WriteAllInProgress = true;
            for (int i = 0; i < GameParameters.MaxPlayerShips; i++)
            {
                WriteSinglePlayerStats(i);
            }
            WriteAllInProgress = false;
        }
    }

    static void WriteSinglePlayerStats(int playerId)
    {
        if (PlayersChangedStats != null
            &&  PlayersChangedStats[playerId] != null
            && PlayersChangedStats[playerId].Count > 0)
        {
            LogHandler.Log($"WriteSinglePlayerStats {playerId}");
            ControlCenter.instance.IncrementAndWritePlayerStats(playerId, PlayersChangedStats[playerId]);
            // Clearing the slot makes the next increment start a new dictionary instead of
            // changing the one just handed off.
            PlayersChangedStats[playerId] = null;
        }
    }

    public static string GetStatName(int statistic)
    {
        return GetStatName((StatisticEnums)statistic);
    }
    public static string GetStatName(StatisticEnums statistic)
    {
        int index = (int)statistic;
        LogHandler.Assert(index >= 0 && index < StatisticNames.Length, "Bad Statistic setup");
        return StatisticNames[index];

    }
}
