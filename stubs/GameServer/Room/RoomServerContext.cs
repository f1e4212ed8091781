// Stand-in for the game server's room (RoomServerContext), which NetworkServer forwards to and this
// source does not hold. It plays the server's side of what NetworkClient speaks over the websocket
// transport on 127.0.0.1:Port and over the awrtc stand-in's room: ship slots, CreateShip with the
// match seed, names, countdown, begin, SyncClients snapshots of every player's reported ship, fire
// relays, ping echoes, kills counted, respawns granted, zones and doom on a timer, the seeded asteroid
// field and the health crystals dropped at deaths, END; the statistics a player reports (T:), and at a win
// the players' kills and the winner's win, are added to their PlayFab accounts through the server API.
// No AI, no physics: what it sends is what clients reported, relayed and counted.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Byn.Awrtc;
using Byn.Awrtc.Unity;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ServerModels;
using UnityEngine;
using UnityEngine.Networking;
using static Assets.Scripts.ObjectControlCommand;

namespace Assets.Scripts
{
    public class RoomServerContext
    {
        // Settings, set before NetworkServer is constructed.
        public static int Port = 8888;
        public static float CountdownSeconds = 10f;
        public static float DoomAfterSeconds = GameParameters.TimeToDoomMode;
        public static float RespawnSeconds = GameParameters.TimeBetweenShipRespawn;
        public static float SyncInterval = 1f / 15;
        public static TextWriter LogWriter = Console.Out;

        class Player
        {
            public int ConnectionId;
            public string Guid;
            public bool Ready;
            public string Name;
            public string PlayfabId;
            public bool Spectator;
            public bool InMatch;
            public bool Alive;
            public int Killer = GameParameters.PlayerNotSeenYetFromServer;
            public double RespawnAt = -1;
            public AllShipsPositionsClass Position;
            public float SpawnHealth;
            public float SpawnShields;
            public int WebRtcSeq = 1;
            public int AsteroidsSent;
            public double FieldSentAt;
        }

        enum Phase { Waiting, Countdown, Running, Ended }

        readonly NetworkServer server;
        readonly Player[] players = new Player[NetworkServer.MaxClients];
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly byte[] rxBuffer = new byte[GameParameters.MaxPacketSize];
        readonly List<int> fires = new List<int>();
        readonly Dictionary<int, BuffStatusClass> buffs = new Dictionary<int, BuffStatusClass>();
        readonly Dictionary<int, (CrystalStatusClass Status, double Ends)> crystals = new Dictionary<int, (CrystalStatusClass, double)>();
        readonly List<SpaceObjedctStatusClass> asteroids = new List<SpaceObjedctStatusClass>();
        readonly Dictionary<short, double> webRtcPending = new Dictionary<short, double>();
        readonly int hostId;
        readonly int channelId;
        IBasicNetwork webRtc;
        string webRtcRoom;
        System.Random random;
        Phase phase;
        int seed;
        double countdownEnd;
        double beginTime;
        double endTime;
        double nextSync;
        int syncSeq;
        int[] kills;
        int participants;
        int received;
        int sent;

        public RoomServerContext(NetworkServer networkServer)
        {
            server = networkServer;
            for (int i = 0; i < NetworkServer.MaxClients; i++)
            {
                server.ClientInfo.ClientsIDWebRtc[i] = -1;
            }
            ConnectionConfig config = new ConnectionConfig();
            channelId = config.AddChannel(QosType.ReliableSequenced);
            config.AddChannel(QosType.Reliable);
            NetworkTransport.Init(new GlobalConfig());
            hostId = NetworkTransport.AddWebsocketHost(new HostTopology(config, NetworkServer.MaxClients), Port);
            UnityCallFactory.EnsureInit(() => { }, e => Log("WebRTC init failed " + e));
            webRtc = UnityCallFactory.Instance.CreateBasicNetwork(string.Empty, new IceServer[0]);
            webRtcRoom = "GameServer" + Port;
            webRtc?.StartServer(webRtcRoom);
            NewMatch();
            Log($"Game server on 127.0.0.1:{Port}, WebRTC room {webRtcRoom}");
        }

        double Now
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        void Log(string msg)
        {
            LogWriter?.WriteLine($"[{Now,8:0.00}] {msg}");
        }

        void NewMatch()
        {
            seed = Environment.TickCount & 0x7fffffff;
            random = new System.Random(seed);
            phase = Phase.Waiting;
            kills = new int[GameParameters.MaxShips];
            buffs.Clear();
            crystals.Clear();
            participants = 0;
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null)
                {
                    players[i].Ready = false;
                    players[i].InMatch = false;
                }
            }
            Log($"New match, seed {seed}");
        }

        public void FixedUpdate()
        {
            ReceiveWebsocket();
            ReceiveWebRtc();
            double now = Now;
            if (phase == Phase.Countdown && now >= countdownEnd)
            {
                BeginGame();
            }
            if (phase == Phase.Running)
            {
                foreach (Player p in players.Where(p => p != null && p.InMatch && !p.Alive && p.RespawnAt >= 0 && now >= p.RespawnAt))
                {
                    p.Alive = true;
                    p.RespawnAt = -1;
                    p.Killer = GameParameters.PlayerNotSeenYetFromServer;
                    p.Position.Health = p.SpawnHealth;
                    p.Position.Shields = p.SpawnShields;
                    Log($"Respawn granted to {Array.IndexOf(players, p)}");
                }
            }
            if (fires.Count > 0)
            {
                string msg = "F:" + string.Join(";", fires);
                for (int i = 0; i < players.Length; i++)
                {
                    if (players[i] != null && players[i].Ready && !fires.Contains(i))
                    {
                        Send(i, msg);
                    }
                }
                fires.Clear();
            }
            if (now >= nextSync && phase != Phase.Ended)
            {
                nextSync = now + SyncInterval;
                SendSnapshot();
            }
            if (phase == Phase.Ended && (now > endTime + 10 || !players.Any(p => p != null)))
            {
                NewMatch();
            }
        }

        void ReceiveWebsocket()
        {
            NetworkEventType type;
            do
            {
                type = NetworkTransport.ReceiveFromHost(hostId, out int connectionId, out int channel, rxBuffer, rxBuffer.Length, out int size, out byte error);
                int slot = Array.FindIndex(players, p => p != null && p.ConnectionId == connectionId);
                switch (type)
                {
                    case NetworkEventType.ConnectEvent:
                        Log($"Connection {connectionId}");
                        break;
                    case NetworkEventType.DataEvent when channel == 1 && rxBuffer.Take(size).SequenceEqual(GameController.EndMessage):
                        HandleEnd();
                        break;
                    case NetworkEventType.DataEvent:
                        string text = Compression.DecompressToString(rxBuffer, 0, size);
                        if (text != null)
                        {
                            Dispatch(slot, connectionId, text, false);
                        }
                        break;
                    case NetworkEventType.DisconnectEvent:
                        if (slot >= 0)
                        {
                            Drop(slot, "connection closed");
                        }
                        break;
                }
            } while (type != NetworkEventType.Nothing);
        }

        void ReceiveWebRtc()
        {
            if (webRtc == null)
            {
                return;
            }
            webRtc.Update();
            while (webRtc.Dequeue(out NetworkEvent evt))
            {
                int slot = Array.IndexOf(server.ClientInfo.ClientsIDWebRtc, (int)evt.ConnectionId.id);
                switch (evt.Type)
                {
                    case NetEventType.NewConnection:
                        webRtcPending[evt.ConnectionId.id] = 0;
                        break;
                    case NetEventType.Disconnected:
                        webRtcPending.Remove(evt.ConnectionId.id);
                        if (slot >= 0)
                        {
                            server.ClientInfo.ClientsIDWebRtc[slot] = -1;
                            Log($"WebRTC of {slot} closed, back to websocket");
                        }
                        break;
                    case NetEventType.UnreliableMessageReceived:
                    case NetEventType.ReliableMessageReceived:
                        MessageDataBuffer data = evt.MessageData;
                        int idx = Array.IndexOf(data.Buffer, (byte)':', 0, data.ContentLength);
                        string text = idx > 0 ? Compression.DecompressToString(data.Buffer, idx + 1, data.ContentLength - idx - 1) : null;
                        if (slot >= 0 && text != null)
                        {
                            Dispatch(slot, players[slot].ConnectionId, text, true);
                        }
                        data.Dispose();
                        break;
                }
            }
            double now = Now;
            foreach (short id in webRtcPending.Keys.Where(k => now >= webRtcPending[k]).ToList())
            {
                // The client echoes "I:<id>" over its websocket, which ties this connection to its slot.
                webRtcPending[id] = now + 0.5;
                byte[] payload = Compression.CompressToByte(Encoding.UTF8.GetBytes("I:" + id));
                byte[] packet = Encoding.UTF8.GetBytes("0:").Concat(payload).ToArray();
                webRtc.SendData(new ConnectionId(id), packet, 0, packet.Length, false);
            }
        }

        void Dispatch(int slot, int connectionId, string text, bool fromWebRTC)
        {
            received++;
            int colon = text.IndexOf(':');
            string kind = colon > 0 ? text.Substring(0, colon) : text;
            string body = colon > 0 ? text.Substring(colon + 1) : string.Empty;
            if (kind == "CONNECT")
            {
                HandleConnect(connectionId, body);
                return;
            }
            if (slot < 0)
            {
                Log($"Message from a connection with no slot: {kind}");
                return;
            }
            switch (kind)
            {
                case "READY":
                    HandleReady(slot, body);
                    break;
                case "PING":
                    // Echo "time:seq:lps" with the throttle as a 4th field.
                    Send(slot, "P:" + body + ":0", false);
                    break;
                case "OCCINPUT":
                    try
                    {
                        server.HandleMessage(slot, body, players[slot].ConnectionId, fromWebRTC);
                    }
                    catch (Exception e)
                    {
                        Log($"Bad OCC from {slot}: {e.Message}");
                    }
                    break;
                case "I":
                    if (short.TryParse(body, out short id))
                    {
                        webRtcPending.Remove(id);
                        server.ClientInfo.ClientsIDWebRtc[slot] = id;
                        players[slot].WebRtcSeq = 1;
                        Log($"WebRTC connection {id} is player {slot}");
                    }
                    break;
                case "H":
                    TransmitMessage("H:" + body);
                    break;
                case "U":
                    DropBuff(body);
                    break;
                case "Spectate":
                    string[] s = body.Split(':');
                    players[slot].Spectator = s.Length == 3 && s[2] == "1";
                    break;
                case "T":
                    string[] stat = body.Trim().Split(',');
                    if (stat.Length == 2 && int.TryParse(stat[0], out int statId) && int.TryParse(stat[1], out int amount)
                        && statId > 0 && statId < (int)StatisticHandler.StatisticEnums.MustBeLastenum)
                    {
                        WriteStatistic(slot, StatisticHandler.GetStatName(statId), amount);
                    }
                    break;
                case "DISCONNECT":
                    Drop(slot, "left");
                    break;
                case "END":
                    HandleEnd();
                    break;
                default:
                    Log($"{kind} from {slot}: {body.Trim()}");
                    break;
            }
        }

        void HandleConnect(int connectionId, string body)
        {
            string guid = body.Split(';')[0];
            int slot = Array.FindIndex(players, p => p != null && p.Guid == guid);
            if (slot < 0)
            {
                slot = Array.FindIndex(players, p => p == null);
            }
            if (slot < 0 || slot >= GameParameters.MaxPlayerShips)
            {
                SendTo(connectionId, "R:full");
                return;
            }
            players[slot] ??= new Player();
            players[slot].ConnectionId = connectionId;
            players[slot].Guid = guid;
            server.ClientInfo.ClientsConnected[slot] = true;
            server.ClientInfo.ClientsGUID[slot] = guid;
            Log($"CONNECT {guid} is player {slot}");
            TransmitCmdToOneClient(slot, new ObjectControlCommand(slot, eCommand.SetPlayerShipNumber));
            if (webRtc != null)
            {
                Send(slot, "W:" + webRtcRoom, false);
            }
        }

        void HandleReady(int slot, string body)
        {
            Player p = players[slot];
            int semi = body.LastIndexOf(';');
            p.Name = GameController.CleanString(semi >= 0 ? body.Substring(0, semi) : body);
            p.PlayfabId = semi >= 0 ? body.Substring(semi + 1) : string.Empty;
            p.Ready = true;
            p.InMatch = phase != Phase.Ended;
            p.Alive = p.InMatch;
            p.Killer = GameParameters.PlayerNotSeenYetFromServer;
            p.Position = null;
            p.RespawnAt = -1;
            p.AsteroidsSent = 0;
            float angle = slot * 2.4f;
            float radius = 60 + 25 * slot;
            TransmitCmdToOneClient(slot, new ObjectControlCommand(slot, radius * Mathf.Cos(angle), radius * Mathf.Sin(angle), null, seed));
            TransmitMessage("N:" + NameSet());
            Log($"READY {slot} {p.Name}");
            if (phase == Phase.Waiting)
            {
                phase = Phase.Countdown;
                countdownEnd = Now + CountdownSeconds;
            }
            if (phase == Phase.Countdown)
            {
                Send(slot, "T:" + (countdownEnd - Now).ToString("0.0"));
            }
            else if (phase == Phase.Running)
            {
                participants++;
                Send(slot, "B:" + NameSet());
            }
        }

        void WriteStatistic(int slot, string name, int amount)
        {
            string id = players[slot].PlayfabId;
            PlayFabServerAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
            {
                PlayFabId = id,
                Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = name, Value = amount } }
            }, r => Log($"{name} +{amount} for {id}"), e => Log($"{name} +{amount} for {id} failed: {e.ErrorMessage}"));
        }

        string NameSet()
        {
            return string.Join(";", Enumerable.Range(0, players.Length)
                .Where(i => players[i] != null && players[i].Ready)
                .Select(i => i + "=" + players[i].Name));
        }

        void DropBuff(string body)
        {
            string[] f = body.Split(',');
            int slot = Enumerable.Range(GameParameters.BuffStartIndex, GameParameters.MaxBuffsInSpace).FirstOrDefault(i => !buffs.ContainsKey(i));
            if (f.Length == 3 && slot > 0 && int.TryParse(f[0], out int type) && float.TryParse(f[1], out float x) && float.TryParse(f[2], out float y))
            {
                buffs[slot] = JsonConvert.DeserializeObject<BuffStatusClass>(JsonConvert.SerializeObject(new { ibuffType = type, xx = x, yy = y }));
            }
        }

        public void ReceiveCmdFromClient(ObjectControlCommand occ, int playerIdx, int clientID, string msgStr)
        {
            Player p = players[playerIdx];
            switch (occ.Command)
            {
                case eCommand.PerformMovement:
                    if (occ.CurrentPostion != null && p.Alive && occ.SpaceObjectId == playerIdx)
                    {
                        if (p.Position == null)
                        {
                            p.SpawnHealth = occ.CurrentPostion.Health;
                            p.SpawnShields = occ.CurrentPostion.Shields;
                        }
                        // A crystal within a ship's collider and its own, as the game scene sizes them, is picked up.
                        foreach (int id in crystals.Keys.Where(k => Vector2.Distance(new Vector2(crystals[k].Status.x, crystals[k].Status.y), occ.CurrentPostion.Position) <= 3.5f).ToList())
                        {
                            crystals.Remove(id);
                        }
                        p.Position = occ.CurrentPostion;
                    }
                    break;
                case eCommand.FireOnly:
                    HandleFireRequest(playerIdx);
                    break;
                case eCommand.Destroy:
                case eCommand.DestroyCollision:
                case eCommand.DestroyCollisionBounceBuff:
                    if (buffs.Remove(occ.SpaceObjectId) || occ.SpaceObjectId != playerIdx || !p.Alive)
                    {
                        break;
                    }
                    HandleDeath(playerIdx, occ);
                    break;
                case eCommand.RequestDoomMode:
                    beginTime = Math.Min(beginTime, Now + 3 - DoomAfterSeconds);
                    break;
                case eCommand.KeepAlive:
                case eCommand.ReportDamage:
                    break;
                default:
                    Log($"{occ.Command} from {playerIdx} not served here");
                    break;
            }
        }

        void HandleDeath(int slot, ObjectControlCommand occ)
        {
            Player p = players[slot];
            int killer = occ.KillersId;
            p.Alive = false;
            p.Killer = killer == GameParameters.PlayerNotSeenYetFromServer ? slot : killer;
            if (killer >= 0 && killer < GameParameters.MaxShips && killer != slot)
            {
                kills[killer]++;
            }
            Log($"Player {slot} died, killer {killer}, kills {string.Join(",", kills.Take(players.Length))}");
            for (int i = 0; i < players.Length; i++)
            {
                if (i != slot && players[i] != null && players[i].Ready)
                {
                    TransmitCmdToOneClient(i, occ);
                }
            }
            if (phase != Phase.Running)
            {
                return;
            }
            for (int n = 0; p.Position != null && n < GameParameters.HealthCrystalsSpawnedPerDrop; n++)
            {
                int id = Enumerable.Range(GameParameters.HealthCrystalStartIndex, GameParameters.MaxCrystals).FirstOrDefault(i => !crystals.ContainsKey(i));
                if (id > 0)
                {
                    Vector2 at = p.Position.Position + UnityEngine.Random.insideUnitCircle * GameParameters.HealthCrystalsSpawnMaxRange;
                    crystals[id] = (new CrystalStatusClass(at, false, -1, p.Killer), Now + GameParameters.HealthCrystalsLifeSpan);
                }
            }
            if (!IsDoom())
            {
                p.RespawnAt = Now + RespawnSeconds;
                return;
            }
            SendSnapshot(); // the last kills reach everyone before the ends
            SendEnd(slot, -1);
            CheckWinner();
        }

        void CheckWinner()
        {
            int[] alive = Enumerable.Range(0, players.Length).Where(i => players[i] != null && players[i].InMatch && players[i].Alive).ToArray();
            if (phase == Phase.Running && IsDoom() && participants > 1 && alive.Length <= 1)
            {
                int winner = alive.Length == 1 ? alive[0] : -1;
                Log($"Match over, winner {winner}");
                if (winner >= 0)
                {
                    // The others already had END with no winner when they died; VictoryWeWon is the winner's screen.
                    SendEnd(winner, winner);
                    for (int i = 0; i < players.Length; i++)
                    {
                        if (players[i] != null && players[i].InMatch && kills[i] > 0)
                        {
                            WriteStatistic(i, StatisticHandler.GetStatName(StatisticHandler.StatisticEnums.LifetTimeKills), kills[i]);
                        }
                    }
                    WriteStatistic(winner, StatisticHandler.GetStatName(StatisticHandler.StatisticEnums.LifeTimeWins), 1);
                }
                phase = Phase.Ended;
                endTime = Now;
            }
        }

        void SendEnd(int slot, int winner)
        {
            Send(slot, $"E:{0f};{(float)(Now - beginTime)};{winner}");
        }

        bool IsDoom()
        {
            return phase == Phase.Running && Now >= beginTime + DoomAfterSeconds;
        }

        void SendSnapshot()
        {
            double now = Now;
            Dictionary<int, AllShipsPositionsClass> positions = new Dictionary<int, AllShipsPositionsClass>();
            int[] active = Enumerable.Repeat(GameParameters.PlayerNotSeenYetFromServer, GameParameters.MaxShips).ToArray();
            Dictionary<int, int> respawns = new Dictionary<int, int>();
            int shipsAlive = 0;
            for (int i = 0; i < players.Length; i++)
            {
                Player p = players[i];
                if (p == null || !p.InMatch)
                {
                    continue;
                }
                if (p.Alive)
                {
                    shipsAlive++;
                    if (p.Position != null)
                    {
                        p.Position.ValidEntry = true;
                        positions[i] = p.Position;
                    }
                }
                else
                {
                    active[i] = p.Killer;
                    if (p.RespawnAt >= 0)
                    {
                        respawns[i] = (int)Math.Ceiling(p.RespawnAt - now);
                    }
                }
            }
            float doomInfo = phase != Phase.Running ? DoomAfterSeconds : IsDoom() ? -1 : (float)(beginTime + DoomAfterSeconds - now);
            PlayerStatsClass stats = new PlayerStatsClass();
            Array.Copy(kills, stats.PlayerKillsById, kills.Length);
            foreach (int id in crystals.Keys.Where(k => now >= crystals[k].Ends).ToList())
            {
                crystals.Remove(id);
            }
            int seq = ++syncSeq;
            Func<Dictionary<int, SpaceObjedctStatusClass>, ObjectControlCommand> snapshot = asteroidsChanges => new ObjectControlCommand(doomInfo, positions, active, null, asteroidsChanges, seq, stats,
                crystals.ToDictionary(c => c.Key, c => c.Value.Status), new Dictionary<int, BuffStatusClass>(buffs), phase == Phase.Running ? Zones(now - beginTime) : null, respawns, shipsAlive, null);
            string common = "Y:" + snapshot(null).Serialize();
            for (int i = 0; i < players.Length; i++)
            {
                Player p = players[i];
                if (p != null && p.Ready && phase == Phase.Running && p.AsteroidsSent < asteroids.Count)
                {
                    // The asteroid field reaches each player once, a batch a snapshot over the websocket (WebRTC
                    // keeps only a pass's newest), where it has drifted to.
                    float t = (float)(now - beginTime);
                    Dictionary<int, SpaceObjedctStatusClass> batch = asteroids.Skip(p.AsteroidsSent).Take(GameParameters.MaxAsteroidsPerSync).ToDictionary(a => a.SpaceObjectId,
                        a => new SpaceObjedctStatusClass(a.SpaceObjectId, a.Position + a.Velocity * t, a.Scale, a.Spin, a.Velocity, a.Health, a.State, a.asteroidType, a.AncestorSpaceObjectId));
                    p.AsteroidsSent += batch.Count;
                    p.FieldSentAt = now;
                    TransmitCmdToOneClient(i, snapshot(batch));
                }
                else if (p != null && p.Ready)
                {
                    // A second more over the websocket, so that no newer snapshot overtakes the field's last batch.
                    Send(i, common, now > p.FieldSentAt + 1);
                }
            }
        }

        RedZoneInfoClass Zones(double t)
        {
            // Each rule (percent of map, seconds): a gap, then the red zone closes on the next safe zone.
            RedZoneInfoClass info = new RedZoneInfoClass();
            float size = Mathf.Max(GameParameters.MapSizeX, GameParameters.MapSizeY);
            Vector2 center = Vector2.zero;
            float radius = Mathf.Sqrt(GameParameters.MapSizeX * (float)GameParameters.MapSizeX + GameParameters.MapSizeY * (float)GameParameters.MapSizeY);
            System.Random zoneRandom = new System.Random(seed);
            double start = 0;
            info.RedZonePosition = center;
            info.RedZoneScale = new Vector2(radius, radius);
            foreach (Vector2 rule in GameParameters.RedZoneClosureRules.Where(r => r.x > 0))
            {
                float nextSize = size * rule.x / 100f;
                float offset = Mathf.Max(0, (size - nextSize) / 2 - 1);
                Vector2 nextCenter = center + new Vector2((float)(zoneRandom.NextDouble() * 2 - 1) * offset, (float)(zoneRandom.NextDouble() * 2 - 1) * offset);
                info.SafeZonePosition = nextCenter;
                info.SafeZoneScale = new Vector2(nextSize, nextSize);
                double closeStart = start + GameParameters.TimeBetweenZoneClosureStarts;
                double closeEnd = closeStart + rule.y;
                float k = Mathf.Clamp01((float)((t - closeStart) / Math.Max(rule.y, 0.01f)));
                info.RedZonePosition = Vector2.Lerp(center, nextCenter, k);
                float r = Mathf.Lerp(radius, nextSize / 2, k);
                info.RedZoneScale = new Vector2(r, r);
                info.ZoneTime = (float)Math.Max(0, closeEnd - t);
                if (t < closeEnd)
                {
                    break;
                }
                center = nextCenter;
                size = nextSize;
                radius = nextSize / 2;
                start = closeEnd;
            }
            return info;
        }

        void Drop(int slot, string why)
        {
            Log($"Player {slot} gone: {why}");
            Player p = players[slot];
            NetworkTransport.Disconnect(hostId, p.ConnectionId, out byte error);
            if (p.InMatch && p.Alive)
            {
                p.Alive = false;
                p.Killer = slot;
                p.RespawnAt = -1;
            }
            players[slot] = null;
            server.ClientInfo.ClientsConnected[slot] = false;
            server.ClientInfo.ClientsIDWebRtc[slot] = -1;
            CheckWinner();
        }

        bool Send(int slot, string msg, bool useWebRtc = false)
        {
            Player p = players[slot];
            if (p == null)
            {
                return false;
            }
            sent++;
            byte[] payload = Compression.CompressToByte(Encoding.UTF8.GetBytes(msg));
            int webRtcId = server.ClientInfo.ClientsIDWebRtc[slot];
            if (useWebRtc && webRtcId >= 0 && webRtc != null)
            {
                byte[] packet = Encoding.UTF8.GetBytes(p.WebRtcSeq++ + ":").Concat(payload).ToArray();
                if (webRtc.SendData(new ConnectionId((short)webRtcId), packet, 0, packet.Length, false))
                {
                    return true;
                }
            }
            return SendTo(p.ConnectionId, msg, payload);
        }

        bool SendTo(int connectionId, string msg, byte[] payload = null)
        {
            // Sequence 0 is always taken by the client; the WebRTC side numbers its own packets.
            payload ??= Compression.CompressToByte(Encoding.UTF8.GetBytes(msg));
            byte[] packet = Encoding.UTF8.GetBytes("0:").Concat(payload).ToArray();
            return NetworkTransport.Send(hostId, connectionId, channelId, packet, packet.Length, out byte error);
        }

        public void HandleFireRequest(int id)
        {
            if (!fires.Contains(id))
            {
                fires.Add(id);
            }
        }

        public void BeginGame()
        {
            phase = Phase.Running;
            beginTime = Now;
            participants = players.Count(p => p != null && p.InMatch);
            Log($"BEGIN with {participants} players");
            // The asteroid field as GameController.PlaceAsteroids lays it out from the match seed.
            UnityEngine.Random.InitState(seed);
            asteroids.Clear();
            for (int i = 0; i < GameParameters.AsteroidsInitialNumberOf; i++)
            {
                Vector2 at = UnityEngine.Random.insideUnitCircle * (GameParameters.MapSizeX - 30);
                float scale = UnityEngine.Random.Range(15, 20);
                float spin = UnityEngine.Random.Range(-100f, 100f);
                Vector2 velocity = new Vector2(UnityEngine.Random.Range(-GameParameters.AsteroidMaxVelocityPerAxis, GameParameters.AsteroidMaxVelocityPerAxis),
                    UnityEngine.Random.Range(-GameParameters.AsteroidMaxVelocityPerAxis, GameParameters.AsteroidMaxVelocityPerAxis));
                asteroids.Add(new SpaceObjedctStatusClass(GameParameters.AsteroidStartIndex + i, at, new Vector2(scale, scale), spin, velocity,
                    GameParameters.AsteroidHealthBySize[(int)SpaceObject.AsteroidType.AsteroidXL], SpaceObjedctStatusClass.AsteroidState.Active, SpaceObject.AsteroidType.AsteroidXL));
            }
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null && players[i].Ready)
                {
                    Send(i, "B:" + NameSet());
                    Send(i, "Z:" + GameParameters.RedZoneClosureRules.Sum(r => r.y + GameParameters.TimeBetweenZoneClosureStarts));
                }
            }
        }

        public void TransmitCmdToOneClient(int playerIdx, ObjectControlCommand occ, bool useUDP = false, bool containsDebug = false)
        {
            Send(playerIdx, (occ.Command == eCommand.SyncClients ? "Y:" : "S:") + occ.Serialize(), useUDP);
        }

        public void TransmitCmdToAllClients(ObjectControlCommand occ, bool useUDP = false, bool containsDebug = false)
        {
            string msg = (occ.Command == eCommand.SyncClients ? "Y:" : "S:") + occ.Serialize();
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null && players[i].Ready)
                {
                    Send(i, msg, useUDP);
                }
            }
        }

        public void TransmitMessage(string msg, int playerIdx = -1, bool reliable = false, bool dropIfLagging = false)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null && (i == playerIdx || playerIdx < 0))
                {
                    Send(i, msg);
                }
            }
        }

        public string GetTransmitThrottleString()
        {
            return "Tx:" + sent;
        }

        public string GetReceiveThrottleString()
        {
            return "Rx:" + received;
        }

        public void HandleEnd()
        {
            Log("Match ended on request");
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null && players[i].Ready)
                {
                    SendEnd(i, -1);
                }
            }
            phase = Phase.Ended;
            endTime = Now;
        }

        public int GetClientCount()
        {
            return players.Count(p => p != null);
        }

        public int GetMaxSpectators()
        {
            return GameParameters.bMaxExtraSpectators;
        }

        public void DisconnectAllClients()
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null)
                {
                    Drop(i, "server closing");
                }
            }
            webRtc?.Dispose();
            webRtc = null;
            NetworkTransport.RemoveHost(hostId);
        }
    }
}
