/*
 * Runs whole matches end to end: each test starts a separate game server process on a free port,
 * points PlayFabStandIn at it, presses Play through the command interpreter and steps frames until
 * GameController reports a started match. A second player, Bob, connects through
 * GameServerProcess.Client. He reports ship states or sends serialized ObjectControlCommands
 * prefixed with "OCCINPUT:". Until steps frames with short sleeps against a wall-clock limit and
 * fails with the tail of the log. Results are read from GameController, UIHandler and the backend
 * state file the server writes. Dispose restores the WebRTC timeout and stops the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Scripts;
using Byn.Awrtc;
using PlayFab;
using UnityEngine;
using Xunit;
using static Assets.Scripts.ObjectControlCommand;

// The Play job as the Player program runs it (its scenes and commands, in this process) against the stand-in
// game server in a process of its own, with a second player scripted over the transport.
[Collection("GameServer")]
public class PlayTests : SceneTest
{
    /// <summary>
    /// Stays null until Play runs, so Dispose uses ?. for tests that never start a server.
    /// </summary>
    Process server;
    /// <summary>
    /// Chosen once per test instance and used by both the server process and Bob's client.
    /// </summary>
    readonly int port = GameServerProcess.FreePort();

    public PlayTests()
    {
        // A static setting, so it must be set before Play starts matchmaking.
        PlayFabStandIn.GameServerPort = port;
        GameParameters.cTimeBetweenClientDisconnectsDeadWebRTC *= 6; // WebRTC's silence is timed by the frames, the server sends in real time
    }

    public override void Dispose()
    {
        // Undoes the constructor's multiplier; the field is static, so without this every test
        // would multiply it by 6 again.
        GameParameters.cTimeBetweenClientDisconnectsDeadWebRTC /= 6;
        server?.Kill();
        // Waits for the process to exit before the base Dispose deletes the data folder the server
        // writes into.
        server?.WaitForExit();
        base.Dispose();
    }

    // Frames about six times faster than real time: the server's clock is real.
    void Until(Func<bool> done, float seconds = 30)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            EngineHost.Step(1f / 60f);
            Thread.Sleep(2);
        }
        // The condition is checked once more after the loop; the log tail is the last 6000
        // characters, so a 10000-character log prints characters 4000 to 9999.
        Assert.True(done(), "timed out; log:\n" + Log.ToString(Math.Max(0, Log.Length - 6000), Math.Min(6000, Log.Length)));
    }

    static string Run(string line)
    {
        string output = Commands.Execute(line);
        // One frame after the command lets its effects run before the output is used.
        EngineHost.Step(1f / 60f);
        return output;
    }

    static AllShipsPositionsClass Ship(Vector2 position, float angle, float health)
    {
        // Only position, angle and health vary; every other field has the same value in every
        // report.
        return new AllShipsPositionsClass(position, health, 20, 0, 0, angle, Vector2.zero, ThrusterStateEnum.OFF, null, -1, WeaponSelectedEnum.SingleShot, 0, false, false, null);
    }

    static GameController Gc => GameController.instance;

    static Ship Ours => (Ship)Gc.AllSpaceGameObjects[Gc.PlayerShipID];

    // Play pressed, the server up with that doom time: the game scene, a server found (or forced to the typed address),
    // READY, countdown, BEGIN.
    void Play(string doom = "6")
    {
        // Passing the same data folder makes the server write the backend state that Statistic
        // reads back.
        server = GameServerProcess.StartProcess(port.ToString(), "--countdown", "1", "--doom", doom, "--data", PlayFabStandIn.DataFolder);
        Run("call UIHandler.JoinGameNow");
        // Gc is checked first because it is null until the game scene loads, and Ours comes last
        // because it indexes with PlayerShipID.
        Until(() => Gc != null && Gc.GameStarted && !Gc.InPregame && Gc.PlayerShipID >= 0 && Ours != null);
    }

    // Bob joins the match as slot 1 and reports his ship; it appears in our view where he says.
    GameServerProcess.Client Bob(Vector2 at, float angle)
    {
        GameServerProcess.Client bob = new GameServerProcess.Client(port, "Bob");
        // Bob must take slot 1, because the tests read his ship at AllSpaceGameObjects[1].
        Assert.Equal(1, bob.Slot);
        bob.Report(Ship(at, angle, 100));
        // Exact equality shows that the reported position reached our view unchanged.
        Until(() => Gc.AllSpaceGameObjects[1] != null && Gc.AllSpaceGameObjects[1].GetPosition() == at);
        return bob;
    }

    // A statistic of the account in the backend's state file, which the server process writes.
    static int Statistic(string playFabId, string name)
    {
        // A statistic the server has not written yet counts as 0.
        return (int?)MenuJobsTests.State()["Accounts"].First(a => (string)a["PlayFabId"] == playFabId)["Statistics"][name] ?? 0;
    }

    static HealthCrystal[] Crystals()
    {
        // Crystals occupy MaxCrystals slots starting at HealthCrystalStartIndex, and OfType skips
        // the empty slots.
        return Gc.AllSpaceGameObjects.Skip(GameParameters.HealthCrystalStartIndex).Take(GameParameters.MaxCrystals).OfType<HealthCrystal>().ToArray();
    }

    [Fact]
    public void PlayFlyFireAndWin_BobMovesAndIsKilled_VictoryThenMenuAndOurKillAndWinInTheBackend()
    {
        Commands.RealTime = false;
        // Returns the account's PlayFab id, which Statistic needs later.
        string id = MenuJobsTests.Pilot("ann");
        Play();
        Vector2 start = Ours.GetPosition();
        int energy = Ours.GetEnergy();
        Run("key W down");
        Run("key Space down");
        // Holding W and Space must both move the ship more than one unit and use energy by firing.
        Until(() => Ours.GetEnergy() < energy && (Ours.GetPosition() - start).magnitude > 1);
        Run("key W up");
        Run("key Space up");

        GameServerProcess.Client bob = Bob(new Vector2(-100, 40), 90);
        // A second report changes both the position and the health, to 60.
        bob.Report(Ship(new Vector2(-90, 45), 90, 60));
        Until(() => Gc.AllSpaceGameObjects[1].GetPosition() == new Vector2(-90, 45));
        Assert.Equal(60, Gc.AllSpaceGameObjects[1].GetHealth());
        // The rotation is compared to three decimal places.
        Assert.Equal(90, Gc.AllSpaceGameObjects[1].GetRotation(), 3);
        Assert.Contains("Ping:", Run("show PingDisplay"));

        Until(() => Gc.DoomMode);
        // Sent from Bob's slot and carrying our ship's id; the checks below show it ends as Bob
        // killed by us.
        bob.Send("OCCINPUT:" + new ObjectControlCommand(bob.Slot, eCommand.Destroy, Gc.PlayerShipID).Serialize());
        Until(() => Gc.WinnerId == Gc.PlayerShipID);
        Assert.Equal(1, Gc.PlayerStats.PlayerKillsById[Gc.PlayerShipID]);
        Assert.Contains(Gc.KillHistory, k => k.VictimId == 1 && k.KillerId == Gc.PlayerShipID);
        Assert.True(UIHandler.instance.IWon);
        Assert.Contains("MatchStats/DeathMessageText: You won!", Run("show UIHandler"));
        // The server process writes the file on its own schedule, so the values are polled.
        Until(() => Statistic(id, LeaderboardHandler.KillStatisticName) == 1 && Statistic(id, LeaderboardHandler.WinStatisticName) == 1);

        Run("call StatsCloseButton:Button.onClick.Invoke");
        // Closing the stats returns to the menu, and the game scene's controller is gone.
        Until(() => !UIHandler.InGame && NavbarHandler.instance != null && Gc == null);
    }

    [Fact]
    public void TypedServer_BobsShotsCostHealthAndKillUs_NoWinnerStatsAndSpectate()
    {
        UIHandler.instance.SubmitServerIP("127.0.0.1");
        UIHandler.instance.SubmitServerPort(port.ToString());
        // Fresh resets this flag after the test, so later tests use normal server selection.
        Matchmaker.ForceServerSelectedTrue = true;
        Play();
        Vector2 us = Ours.GetPosition();
        // Bob sits 20 units below us at angle 0, a place from which his shots reach our ship.
        GameServerProcess.Client bob = Bob(us + new Vector2(0, -20), 0);
        Until(() => Gc.DoomMode);

        // Health and shield are counted together, so damage is seen whichever of them takes it.
        float health = Ours.GetHealth() + Ours.shield;
        // At most 40 shots, and firing stops as soon as our ship is deactivated.
        for (int shot = 0; shot < 40 && Ours.gameObject.activeSelf; shot++)
        {
            bob.Send("OCCINPUT:" + new ObjectControlCommand(bob.Slot, eCommand.FireOnly).Serialize());
            // Ten frames pass between shots, so each one can travel and hit.
            for (int i = 0; i < 10; i++)
            {
                EngineHost.Step(1f / 60f);
                Thread.Sleep(2);
            }
        }
        Until(() => !Ours.gameObject.activeSelf && UIHandler.instance.MatchStats.gameObject.activeSelf);
        Assert.True(Ours.GetHealth() + Ours.shield < health);
        KillInfo death = Gc.KillHistory.Last();
        Assert.Equal((1, Gc.PlayerShipID), (death.KillerId, death.VictimId));
        // With our ship dead, no winner is set.
        Assert.Equal(-1, Gc.WinnerId);
        string screen = Run("show UIHandler");
        Assert.Contains("MatchStats/DeathMessageText: Killed by Bob", screen);
        // After our death the camera moves on to Bob's ship (id 1).
        Until(() => Gc.CameraFollowID == 1);
        Run("call SpectateButton:Button.onClick.Invoke");
        Assert.Contains("Bob", UIHandler.instance.SpectatingButtonText.text);

        Run("call StatsCloseButton:Button.onClick.Invoke");
        Until(() => !UIHandler.InGame && NavbarHandler.instance != null);
    }

    [Fact]
    public void WebRtcCarriesTheSnapshots_WhenItDiesTheWebsocketGoesOn()
    {
        Play();
        GameServerProcess.Client bob = Bob(new Vector2(-100, 40), 90);
        // The WebRTC channel is a private field of NetworkClient, so it is read through
        // reflection.
        FieldInfo channel = typeof(NetworkClient).GetField("WebRTC", BindingFlags.NonPublic | BindingFlags.Instance);
        WebRTCclass webRtc = (WebRTCclass)channel.GetValue(NetworkClient.networkClient);
        // Waits for a WebRTC id and at least one received sequence number.
        Until(() => NetworkClient.MyIdWebRtc >= 0 && webRtc.LastSeqRx > 0);
        int carried = webRtc.LastSeqRx;
        bob.Report(Ship(new Vector2(-80, 40), 90, 100));
        // The sequence number must move past the saved value together with the new position, so at
        // least one snapshot came over WebRTC.
        Until(() => Gc.AllSpaceGameObjects[1].GetPosition() == new Vector2(-80, 40) && webRtc.LastSeqRx > carried);

        string rooms = AwrtcStandIn.RendezvousFolder;
        AwrtcStandIn.RendezvousFolder = Path.Combine(PlayFabStandIn.DataFolder, "no-rooms"); // no WebRTC comes back
        try
        {
            // Asks the WebRTC channel to disconnect; with no rendezvous rooms left it cannot
            // reconnect.
            WebRTCclass.RequestDisconnect = true;
            Until(() => webRtc.IsShutdown);
            // This position can now only arrive over the websocket.
            bob.Report(Ship(new Vector2(-70, 40), 90, 100));
            Until(() => Gc.AllSpaceGameObjects[1].GetPosition() == new Vector2(-70, 40));
            Assert.False(NetworkClient.networkClient.IsWebRtcActive && NetworkClient.MyIdWebRtc >= 0);
        }
        finally
        {
            // The folder setting is static, so it is restored even if an assertion fails.
            AwrtcStandIn.RendezvousFolder = rooms;
        }
    }

    [Fact]
    public void Matchmaking_WhenConfirmingReadsOfTheLockFailTheSearchGoesBackThroughTheDeadlineCheck()
    {
        MenuJobsTests.Pilot("ann");
        ControlCenter cc = ControlCenter.instance;
        string dummy = null;
        int checks = 0;
        Application.logMessageReceived += (line, trace, type) =>
        {
            if (line.Contains("WriteLockKey done"))
            {
                // Keeps the real id so the next message can put it back.
                dummy = cc.DummyPlayerEntityId;
                cc.DummyPlayerEntityId = "elsewhere"; // the confirming read finds no lock: a read error
            }
            else if (line.Contains("Unable to confirm lock key"))
            {
                cc.DummyPlayerEntityId = dummy; // writes still go through
            }
            // Counts each pass through the deadline check, in either branch.
            checks += line.Contains("WaitingBeforeDeadmanCheck done") ? 1 : 0;
        };
        Run("call UIHandler.JoinGameNow");
        // Two passes show that after the failed confirmation the search came back through the
        // check.
        Until(() => checks == 2);
    }

    [Fact]
    public void AsteroidsFromTheSnapshotsTakeBullets_ACrystalDroppedAtBobsDeathHealsUsOnce()
    {
        // A doom time of 600 keeps the match out of doom mode for the whole test.
        Play("600");
        // Waits until the first and the last asteroid slots are filled from the snapshots.
        Until(() => Gc.AllSpaceGameObjects[GameParameters.AsteroidStartIndex] is Asteroid && Gc.AllSpaceGameObjects[GameParameters.AsteroidStartIndex + GameParameters.AsteroidsInitialNumberOf - 1] is Asteroid);
        // Scaling by 1.1 keeps only asteroids with a margin from the map edge; one at (100, 0) is
        // tested as (110, 0).
        Asteroid asteroid = Gc.AllSpaceGameObjects.OfType<Asteroid>().First(a => !SpaceObject.IsOutOfMap(a.GetPosition() * 1.1f));
        Assert.Equal(SpaceObject.AsteroidType.AsteroidXL, asteroid.asteroidType);
        asteroid.TakeDamage(GameParameters.ShipBulletDamage, Gc.PlayerShipID);
        Assert.True(asteroid.gameObject.activeSelf); // one bullet does not break an XL asteroid
        // Our ship goes 30 units below the asteroid at angle 0, the direction in which our bullets
        // reach it.
        Ours.SetPosition(asteroid.GetPosition() - new Vector2(0, 30));
        Ours.SetAngle(0);
        Run("key Space down");
        Until(() => !asteroid.gameObject.activeSelf);
        Run("key Space up");

        GameServerProcess.Client bob = Bob(new Vector2(-100, 40), 90);
        // The same Destroy command as in the first test, which counts as a kill of Bob's ship; his
        // death drops the crystals near (-100, 40).
        bob.Send("OCCINPUT:" + new ObjectControlCommand(bob.Slot, eCommand.Destroy, Gc.PlayerShipID).Serialize());
        Until(() => Crystals().Length == GameParameters.HealthCrystalsSpawnedPerDrop);
        HealthCrystal[] dropped = Crystals();
        Assert.All(dropped, c => Assert.InRange(Vector2.Distance(c.GetPosition(), new Vector2(-100, 40)), 0, GameParameters.HealthCrystalsSpawnMaxRange));
        int picked = dropped[0].SpaceObjectId;
        // Health is lowered to 50 so that the healing can be measured.
        Ours.SetHealth(50);
        Ours.SetPosition(dropped[0].GetPosition());
        Until(() => Gc.AllSpaceGameObjects[picked] == null);
        Stopwatch settle = Stopwatch.StartNew();
        Until(() => settle.ElapsedMilliseconds > 500); // later snapshots do not bring it back
        Assert.Null(Gc.AllSpaceGameObjects[picked]);
        // Every crystal gone adds HealthCrystalValue once: with one picked up, health is 50 plus
        // one value, even if several overlapped.
        Assert.Equal(50 + dropped.Count(c => c == null || !c.gameObject.activeSelf) * GameParameters.HealthCrystalValue, Ours.GetHealth());
    }
}
