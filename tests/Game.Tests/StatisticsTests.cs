using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;
using static StatisticHandler;

// Statistics a client reports to the stand-in game server (its own process, sharing the PlayFab state file)
// reach the leaderboards the client reads.
[Collection("GameServer")]
public class StatisticsTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "stats-" + Guid.NewGuid().ToString("N"));
    Process server;
    string id;

    public void Dispose()
    {
        server?.Kill();
        server?.WaitForExit();
        EngineHost.Reset();
        PlayFabStandIn.Reset();
        Directory.Delete(folder, true);
    }

    static T Answer<T>(Action<Action<T>, Action<PlayFabError>> call) where T : class
    {
        T result = null;
        PlayFabError error = null;
        call(r => result = r, e => error = e);
        for (int i = 0; i < 5 && result == null && error == null; i++)
        {
            EngineHost.Step(1f / 60f);
        }
        Assert.Null(error);
        return result;
    }

    int Score(string statistic)
    {
        return Answer<GetLeaderboardResult>((ok, fail) => PlayFabClientAPI.GetLeaderboard(
            new GetLeaderboardRequest { StatisticName = statistic }, ok, fail)).Leaderboard.Find(e => e.PlayFabId == id)?.StatValue ?? 0;
    }

    [Fact]
    public void ReportedKillsAndWinsAddUpInTheLeaderboards()
    {
        EngineHost.Reset();
        PlayFabStandIn.DataFolder = folder;
        PlayFabStandIn.Reset();
        id = Answer<LoginResult>((ok, fail) => PlayFabClientAPI.LoginWithCustomID(
            new LoginWithCustomIDRequest { CustomId = "ann", CreateAccount = true }, ok, fail)).PlayFabId;

        int port = GameServerTests.FreePort();
        server = GameServerTests.StartProcess(port.ToString(), "--data", folder);

        GameServerTests.Client ann = new GameServerTests.Client(port, "Ann", id);
        ann.Send($"T:{(int)StatisticEnums.LifeTimeWins},1 ");
        ann.Send($"T:{(int)StatisticEnums.LifetTimeKills},3 ");
        ann.Send($"T:{(int)StatisticEnums.LifetTimeKills},2 ");
        for (int i = 0; i < 50 && Score(LeaderboardHandler.KillStatisticName) != 5; i++)
        {
            Thread.Sleep(100);
        }
        Assert.Equal(5, Score(LeaderboardHandler.KillStatisticName));
        Assert.Equal(1, Score(LeaderboardHandler.WinStatisticName));
    }
}
