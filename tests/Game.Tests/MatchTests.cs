/*
 * Drives GameController inside the game scene, joining through the menu's own path with the test
 * acting as the server. That server is a NetworkTransport websocket host on a free port that
 * receives the client's first messages and can send more, while most server traffic is handed
 * straight to GameController.HandleOcc. Ships creates our ship 0 and another player's ship 1 from
 * the messages a server would send. Sync builds SyncClients snapshots, and GameController applies
 * one only when its sequence number is newer than the last. Other tests reach ship damage, buffs,
 * spectating, radar, the WebRTC link, GameParameters layout, SoundsLibrary and red-zone checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static Assets.Scripts.ObjectControlCommand;

// Issue 4: the match's rules through the game's own classes as GameController joins them.
public class MatchTests : SceneTest
{
    readonly int port = GameServerProcess.FreePort();
    /// <summary>
    /// Stays -1 until JoinGame adds the host; Dispose removes whatever host id is held here.
    /// </summary>
    int server = -1;
    /// <summary>
    /// The connection id of the last event the host received; Send replies on it.
    /// </summary>
    int connection;
    /// <summary>
    /// What the host received, in order: event type names, or decompressed text for data events.
    /// </summary>
    readonly List<string> heard = new List<string>();

    // Into the game scene as the menu goes there: the server address typed in, then Play. The "server" is a
    // transport host on that port that only listens; the tests hand GameController what a server sends.
    GameController JoinGame()
    {
        ConnectionConfig config = new ConnectionConfig();
        // Channel 0 is ReliableSequenced, which Send uses; channel 1 is Reliable. The topology
        // allows two connections.
        config.AddChannel(QosType.ReliableSequenced);
        config.AddChannel(QosType.Reliable);
        server = NetworkTransport.AddWebsocketHost(new HostTopology(config, 2), port);
        UIHandler.instance.SubmitServerIP("127.0.0.1");
        UIHandler.instance.SubmitServerPort(port.ToString());
        // Makes Matchmaker report a server as chosen, so JoinGameNow goes straight to the typed-in
        // address.
        Matchmaker.ForceServerSelectedTrue = true;
        UIHandler.instance.JoinGameNow();
        byte[] buf = new byte[GameParameters.MaxPacketSize];
        // Up to 600 frames of 1/60 s with 5 ms pauses; the loop stops as soon as two entries are
        // heard.
        for (int i = 0; i < 600 && heard.Count < 2; i++) // the transport connect, then CONNECT
        {
            // Each engine step gives the client a frame to connect and send.
            EngineHost.Step(1f / 60f);
            Thread.Sleep(5);
            NetworkEventType t = NetworkTransport.ReceiveFromHost(server, out int c, out int ch, buf, buf.Length, out int size, out byte e);
            if (t != NetworkEventType.Nothing)
            {
                // The client's messages carry no header, so decompression starts at offset 0.
                // Other events are stored by name, such as "ConnectEvent".
                heard.Add(t == NetworkEventType.DataEvent ? Compression.DecompressToString(buf, 0, size) : t.ToString());
                connection = c;
            }
        }
        Assert.True(GameController.instance.status.Connected);
        return GameController.instance;
    }

    // A message as the server sends it: a sequence number, then the compressed text.
    void Send(string msg)
    {
        // The header is always "0:". The receiver splits at the first ':' and decompresses what
        // follows.
        byte[] packet = Encoding.UTF8.GetBytes("0:").Concat(Compression.CompressToByte(Encoding.UTF8.GetBytes(msg))).ToArray();
        NetworkTransport.Send(server, connection, 0, packet, packet.Length, out byte error);
    }

    static AllShipsPositionsClass Entry(Vector2 position, float health, float shields, float angle, Vector2 velocity)
    {
        // Only position, health, shields, angle and velocity vary; every other field takes a
        // neutral value such as OFF, None, -1 or null.
        return new AllShipsPositionsClass(position, health, 0, 0, shields, angle, velocity, ThrusterStateEnum.OFF, null, -1, WeaponSelectedEnum.None, 0, false, false, null);
    }

    // A SyncClients snapshot as the server sends it, every ship alive unless told who killed whom.
    static ObjectControlCommand Sync(int seq, Dictionary<int, AllShipsPositionsClass> positions, PlayerStatsClass stats = null, Dictionary<int, BuffStatusClass> buffs = null, Dictionary<int, int> respawns = null, int[] alive = null, int[] bounties = null)
    {
        // Each slot holds PlayerNotSeenYetFromServer for a live ship or the killer's id for a dead
        // one. For example, ship 0 killed by ship 1 holds 1.
        alive = alive ?? Enumerable.Repeat(GameParameters.PlayerNotSeenYetFromServer, GameParameters.MaxShips).ToArray();
        return new ObjectControlCommand(100, positions, alive, null, null, seq, stats, null, buffs, null, respawns, positions.Count, bounties);
    }

    // Our ship 0 and another player's ship 1, as the server's ship slot, CreateShip and first sync make them.
    Ship[] Ships(GameController gc)
    {
        // Our slot is set to 0 first, so the ship created next is ours and ship 1 is the other
        // player's.
        gc.HandleOcc(new ObjectControlCommand(0, eCommand.SetPlayerShipNumber));
        gc.HandleOcc(new ObjectControlCommand(0, 10, 10, new List<MidgroundAssetInfo>(), 7));
        // Sequence 1 here means each test's own snapshots must start at 2 or later to be applied.
        gc.HandleOcc(Sync(1, new Dictionary<int, AllShipsPositionsClass> { [1] = Entry(new Vector2(50, 50), 100, 0, 0, Vector2.zero) }));
        EngineHost.Step(1f / 60f);
        // AllSpaceGameObjects is indexed by space object id.
        return new[] { (Ship)gc.AllSpaceGameObjects[0], (Ship)gc.AllSpaceGameObjects[1] };
    }

    public override void Dispose()
    {
        // The host is removed before the base teardown, so the next test can bind a port again.
        NetworkTransport.RemoveHost(server);
        base.Dispose();
    }

    [Fact]
    public void SyncClients_EntrySetsAnotherShipButNotOurs()
    {
        GameController gc = JoinGame();
        Ship[] ships = Ships(gc);
        Vector2 ours = ships[0].GetPosition();
        PlayerStatsClass stats = new PlayerStatsClass();
        // Ship 1 with two kills becomes the top row of the TopThree board and the leader whose
        // nametag is outlined.
        stats.PlayerKillsById[1] = 2;
        // Entry 0 carries values far from our ship's; the assertion at the end shows our own
        // ship's position is not taken from snapshots.
        gc.HandleOcc(Sync(2, new Dictionary<int, AllShipsPositionsClass>
        {
            [0] = Entry(new Vector2(-300, -300), 5, 5, 45, Vector2.one),
            [1] = Entry(new Vector2(30, 40), 70, 20, 90, new Vector2(1, 2)),
        }, stats));
        Assert.Contains("TopThree/Kills0: 2", Commands.Execute("show TopThreeUIManager"));
        Assert.Equal(new Vector2(30, 40), ships[1].GetPosition());
        // Rotation is compared to three decimal places.
        Assert.Equal(90, ships[1].GetRotation(), 3);
        Assert.Equal(new Vector2(1, 2), ships[1].GetVelocity());
        Assert.Equal(70, ships[1].GetHealth());
        Assert.Equal(20, ships[1].shield, 3);
        Assert.Equal(ours, ships[0].GetPosition());

        // Sequence 2 again, which is not newer than the last applied snapshot, so it is ignored.
        gc.HandleOcc(Sync(2, new Dictionary<int, AllShipsPositionsClass> { [1] = Entry(new Vector2(-1, -1), 1, 0, 0, Vector2.zero) }));
        Assert.Equal(new Vector2(30, 40), ships[1].GetPosition()); // a stale snapshot changes nothing
        EngineHost.Step(1f / 60f);
        // After one frame, exactly one Nametag has its outline active; Single fails if none or
        // several do.
        Nametag leader = Object.FindObjectsOfType<Nametag>().Single(n => n.myOutline.activeSelf);
        Assert.Equal(1, leader.mySpaceObjectId);
        Assert.Equal(leader.myText.color, leader.myOutline.GetComponent<SpriteRenderer>().color); // in the leader's colour
        // None of these messages may have disconnected the client or replaced the controller.
        Assert.True(gc.status.Connected && GameController.instance == gc);
    }

    [Fact]
    public void TakeDamage_ShieldThenHealthThenDeathCreditedToTheAttacker()
    {
        GameController gc = JoinGame();
        Ship[] ships = Ships(gc);
        // Puts ship 1 at health 70 and shield 20 before the damage steps.
        gc.HandleOcc(Sync(2, new Dictionary<int, AllShipsPositionsClass> { [1] = Entry(new Vector2(30, 40), 70, 20, 0, Vector2.zero) }));
        Ship victim = ships[1];

        // 15 damage goes to the shield first: 20 becomes 5 and health stays 70.
        victim.TakeDamage(15, 0);
        Assert.Equal((5f, 70), (victim.shield, victim.GetHealth()));
        // 10.5 damage: the shield absorbs 5 and the remaining 5.5 falls on health, 70 - 5.5 =
        // 64.5, which comes out as 64.
        victim.TakeDamage(10.5f, 0);
        Assert.Equal((0f, 64), (victim.shield, victim.GetHealth()));
        victim.shield = 10;
        // healthOnly skips the shield: health goes from 64 to 60 and the shield stays at 10.
        victim.TakeDamage(4, 0, healthOnly: true);
        Assert.Equal((10f, 60), (victim.shield, victim.GetHealth()));
        Assert.Empty(gc.KillHistory);

        // Lethal damage zeroes health, deactivates the ship, credits attacker 0 with one kill and
        // records one KillInfo.
        victim.TakeDamage(1000, 0);
        Assert.Equal(0, victim.GetHealth());
        Assert.False(victim.gameObject.activeSelf);
        Assert.Equal(1, gc.PlayerStats.PlayerKillsById[0]);
        KillInfo kill = Assert.Single(gc.KillHistory);
        Assert.Equal((0, 1), (kill.KillerId, kill.VictimId));
        victim.TakeDamage(1000, 0);
        Assert.Equal(1, gc.PlayerStats.PlayerKillsById[0]); // a dead ship dies once

        // Our own ship dies with itself as attacker inside the red zone; no kill is credited and
        // the record's killer id is negative.
        ships[0].TakeDamage(1000, 0, redZone: true);
        Assert.Equal(1, gc.PlayerStats.PlayerKillsById[0]); // no credit for one's own death
        Assert.True(gc.KillHistory[1].KillerId < 0);
        Assert.True(gc.status.Connected && GameController.instance == gc);
    }

    [Fact]
    public void Buff_DroppedOnOurShipIsPickedUpAndShownInItsSlot_AnUnownedOneCannotBeSelected()
    {
        GameController gc = JoinGame();
        Ship[] ships = Ships(gc);
        // "B:" is the begin message that ends the pregame.
        Send("B:0=Ann(,,,,,,)"); // BEGIN, with our name and no ship template
        RunUntil(() => !gc.InPregame);
        Vector2 at = ships[0].GetPosition();
        // The buff is placed at our ship's position. Invariant formatting keeps a '.' decimal
        // point in the JSON under any culture.
        BuffStatusClass buff = Newtonsoft.Json.JsonConvert.DeserializeObject<BuffStatusClass>(System.FormattableString.Invariant($"{{\"ibuffType\":{(int)Buff.BuffType.BuffFireRate},\"xx\":{at.x},\"yy\":{at.y}}}"));
        // BuffStartIndex is the first space object id in the buff range.
        gc.HandleOcc(Sync(2, new Dictionary<int, AllShipsPositionsClass>(), null, new Dictionary<int, BuffStatusClass> { [GameParameters.BuffStartIndex] = buff }));
        EngineHost.Step(1f / 60f);

        Assert.Equal(Buff.BuffType.BuffFireRate, ships[0].Buffs[0]);
        Assert.Equal("BuffFireRate", BuffUIManager.instances[0].BuffNameText.text);
        Assert.Equal("BuffFireRate", BuffUIManager.instances[0].GetComponent<Image>().overrideSprite.name);

        // Opens the buff inventory popup. Pressing Enter then selects its first entry, and a frame
        // is stepped after the key goes down and again after it goes up.
        Commands.Execute("call BuffInventory0:BuffInventoryHandler.ToggleBuffInventoryPopup");
        Commands.Execute("key Enter down"); // select at once, on the first buff, which the ship does not own
        EngineHost.Step(1f / 60f);
        Commands.Execute("key Enter up");
        EngineHost.Step(1f / 60f);
        Assert.Equal(Buff.BuffType.BuffFireRate, ships[0].Buffs[0]);
    }

    [Fact]
    public void Respawn_AfterSpectatingTheCameraIsBackOnOurShip()
    {
        GameController gc = JoinGame();
        Ship[] ships = Ships(gc);
        // Ship 1 kills our ship, so pressing Spectate moves the camera to ship 1.
        ships[0].TakeDamage(1000, 1);
        Commands.Execute("call SpectateButton:Button.onClick.Invoke");
        Assert.Equal(1, gc.CameraFollowID);

        // A snapshot with our entry and a respawn record for ship 0 brings the ship back and
        // returns the camera to it.
        gc.HandleOcc(Sync(2, new Dictionary<int, AllShipsPositionsClass> { [0] = Entry(new Vector2(5, 5), 100, 0, 0, Vector2.zero) }, respawns: new Dictionary<int, int> { [0] = 0 }));
        Assert.True(ships[0].gameObject.activeSelf);
        Assert.Equal(0, gc.CameraFollowID);
    }

    [Fact]
    public void WebRtc_ASilentLinkIsShutDownWhileTheWebsocketTalks()
    {
        JoinGame();
        // The room name includes the port, so parallel runs on different ports do not share a
        // room.
        Byn.Awrtc.IBasicNetwork room = Byn.Awrtc.Unity.UnityCallFactory.Instance.CreateBasicNetwork(string.Empty, new Byn.Awrtc.IceServer[0]);
        room.StartServer("MatchTests" + port);
        // NetworkClient keeps its WebRTC link in a private field, so reflection is used to read
        // it.
        WebRTCclass webRtc = (WebRTCclass)typeof(NetworkClient).GetField("WebRTC", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(NetworkClient.networkClient);
        // "W:" gives the client the room to join over WebRTC.
        Send("W:MatchTests" + port);
        RunUntil(() => webRtc.Operational);
        // Pings keep the websocket active on every check while nothing arrives over WebRTC; the
        // loop ends once the link is shut down.
        RunUntil(() =>
        {
            Send("P:0:0:0:-1"); // pings over the websocket, nothing over WebRTC
            return webRtc.IsShutdown;
        });
        room.Dispose();
    }

    [Fact]
    public void WithoutWebRtc_TheWebsocketsMessagesAreRead()
    {
        // GameParameters is static and shared, so the finally block restores the flag even if the
        // test fails.
        GameParameters.NetworkUseWebRTC = false; // as title data may set it
        try
        {
            JoinGame();
            Send("H:All pilots to the zone");
            RunUntil(() => BroadcastText.instance.gameObject.activeSelf);
            Assert.Equal("All pilots to the zone", BroadcastText.instance.GetComponent<TMPro.TMP_Text>().text);
        }
        finally
        {
            GameParameters.NetworkUseWebRTC = true;
        }
    }

    [Fact]
    public void UpdateConstants_OneCallLaysTheRangesOutWithinThePool()
    {
        // One UpdateConstants call must place the freighter range right before the asteroids and
        // end the buff range exactly at MaxSpaceObjects.
        GameParameters.MaxFreighters = 30; // as the class holds it before the first call
        GameParameters.UpdateConstants();
        Assert.Equal(GameParameters.FreighterStartIndex + GameParameters.MaxFreighters, GameParameters.AsteroidStartIndex);
        Assert.Equal(GameParameters.MaxSpaceObjects, GameParameters.BuffStartIndex + GameParameters.MaxBuffsInSpace);
    }

    [Fact]
    public void Spectate_WithNoOtherShipLeftTheCameraStays()
    {
        GameController gc = JoinGame();
        Ships(gc);
        int[] killed = Enumerable.Repeat(GameParameters.PlayerNotSeenYetFromServer, GameParameters.MaxShips).ToArray();
        killed[0] = 1;
        killed[1] = 0;
        // Ship 0 is marked killed by ship 1 and ship 1 killed by ship 0, so no live ship is left
        // to watch.
        gc.HandleOcc(Sync(2, new Dictionary<int, AllShipsPositionsClass>(), alive: killed)); // both ships dead
        int watched = gc.CameraFollowID;
        // Commands returns an empty string when the call raises no error.
        Assert.Equal("", Commands.Execute("call SpectateButton:Button.onClick.Invoke"));
        killed[0] = GameParameters.PlayerNotSeenYetFromServer;
        // Sequence 3 is newer than 2, so this snapshot is applied even though its position
        // dictionary is empty.
        gc.HandleOcc(Sync(3, new Dictionary<int, AllShipsPositionsClass>(), alive: killed)); // only ours not marked killed
        Assert.Equal("", Commands.Execute("call SpectateButton:Button.onClick.Invoke"));
        Assert.Equal(watched, gc.CameraFollowID);
    }

    [Fact]
    public void Radar_TheMeterShowsTheDistanceToOurBounty()
    {
        GameController gc = JoinGame();
        Ship[] ships = Ships(gc);
        Send("B:0=Ann(,,,,,,)");
        RunUntil(() => !gc.InPregame);
        int[] bounties = Enumerable.Repeat(-1, GameParameters.MaxShips).ToArray();
        // Slot 0, our ship, has ship 1 as its bounty; the other slots hold -1.
        bounties[0] = 1;
        // Ship 1 is placed exactly 100 units above our ship, so the distance is 100.
        gc.HandleOcc(Sync(2, new Dictionary<int, AllShipsPositionsClass> { [1] = Entry(ships[0].GetPosition() + new Vector2(0, 100), 100, 0, 0, Vector2.zero) }, bounties: bounties));
        EngineHost.Step(1f / 60f);
        Assert.Equal(1, gc.BountySpaceObjectId);
        // A distance of 100 units is shown as 109.4 with one decimal.
        Assert.Equal("109.4 Yards", Radar.instance.DistanceMeter.text); // 100 units
    }

    [Fact]
    public void BroadcastInput_HiddenAtStartAndStaysOpenOnceOpened()
    {
        GameController gc = JoinGame();
        // Runs past one second of fixed time, so an input opened at start would already be visible
        // here.
        RunUntil(() => Time.fixedTime > 1);
        Assert.False(gc.broadcastInput.gameObject.activeSelf);
        Assert.False(BroadcastInput.IsBroadcastInputActiveRecently);
        gc.OpenBroadcastInput();
        // Half a second later, both the object and the recent-activity flag must be on.
        EngineHost.Step(0.5f);
        Assert.True(gc.broadcastInput.gameObject.activeSelf && BroadcastInput.IsBroadcastInputActiveRecently);
    }

    [Fact]
    public void IncrementPlayerStat_ANegativePlayerIndexIsSkipped()
    {
        JoinGame();
        // The log text is matched as the code writes it.
        StatisticHandler.IncrementPlayerStat(-1, StatisticHandler.StatisticEnums.LifeTimeWins, 1);
        Assert.Contains("Skiping IncrementPlayerStat -1", Log.ToString());
    }

    // A script whose Awake reads the library, as a ship's does.
    class SoundsReader : MonoBehaviour
    {
        void Awake()
        {
            Assert.NotNull(SoundsLibrary.Instance);
        }
    }

    [Fact]
    public void SoundsLibrary_ReadBeforeItsAwakeStillHoldsItsClips()
    {
        // Destroy takes effect at the end of a frame, hence the step before the new library is
        // built.
        Object.FindObjectsOfType<SoundsLibrary>().ToList().ForEach(s => Object.Destroy(s.gameObject)); // none yet, as at the first scene
        EngineHost.Step(1f / 60f);
        GameObject sounds = new GameObject("SoundsLibrary");
        // The object stays inactive while components are added, so neither Awake runs until
        // activation.
        sounds.SetActive(false);
        // The reader is added before the library; it checks that Instance is already set when its
        // own Awake runs on activation.
        sounds.AddComponent<SoundsReader>();
        SoundsLibrary library = sounds.AddComponent<SoundsLibrary>();
        library.HitSound = new AudioClip();
        sounds.SetActive(true);
        Assert.Same(library, SoundsLibrary.Instance);
        // The indexer looks up a clip by its field name and must return the clip assigned before
        // activation.
        Assert.Same(library.HitSound, SoundsLibrary.Instance["HitSound"]);
    }

    [Fact]
    public void IsInsideRedZone_FollowsTheZonePlaceZonesHolds()
    {
        GameObject field = new GameObject("PlayField");
        field.AddComponent<SpriteRenderer>();
        PlaceZones zones = field.AddComponent<PlaceZones>();
        // A frame lets PlaceZones initialise on the new object before zones are created.
        EngineHost.Step(1f / 60f);

        zones.CreateZoneClosureInfo();
        float edge = zones.redZone.transform.localScale.x;
        // The starting zone's scale equals the map's diagonal. For example, a 3 by 4 map would
        // give 5.
        Assert.Equal(Mathf.Sqrt(GameParameters.MapSizeX * GameParameters.MapSizeX + GameParameters.MapSizeY * GameParameters.MapSizeY), edge, 3);
        // With the zone centred at the origin, a point 1 unit inside the edge is safe and a point
        // 1 unit outside is in the red zone.
        Assert.False(SpaceObject.IsInsideRedZone(new Vector2(0, edge - 1)));
        Assert.True(SpaceObject.IsInsideRedZone(new Vector2(0, edge + 1)));
        // The extra argument of 2 widens the check, so a point 1 unit inside the edge counts as in
        // the red zone.
        Assert.True(SpaceObject.IsInsideRedZone(new Vector2(0, edge - 1), 2));

        // The zone is moved to (100, 0) with scale 10. (105, 5) is about 7.07 from the centre, so
        // it is safe; the origin is 100 away, so it is in the red zone.
        zones.UpdateZones(new ObjectControlCommand.RedZoneInfoClass { RedZonePosition = new Vector2(100, 0), RedZoneScale = new Vector2(10, 10) });
        Assert.False(SpaceObject.IsInsideRedZone(new Vector2(105, 5)));
        Assert.True(SpaceObject.IsInsideRedZone(new Vector2(0, 0)));
    }
}
