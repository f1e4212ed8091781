/*
 * Defines the server-side network front end and the command object it exchanges with clients.
 * NetworkServer keeps per-slot client arrays and otherwise hands its sends, receives, game start,
 * fire requests and shutdown to a RoomServerContext it creates. Incoming bytes pass from RxDataMsg
 * into HandleMessage, which screens short strings for the message magic, parses the text into an
 * ObjectControlCommand and forwards it with a client id derived from the connection id.
 * ObjectControlCommand is one JSON record for every command kind: its eCommand value decides which
 * members matter, each constructor fills one kind and resets the rest, and nested classes carry
 * ship, asteroid, crystal, buff, red-zone and kill-count snapshots. CreateFromSerial and Serialize
 * are the two ends of that wire format.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using TMPro;
using System.Text;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using PlayFab.GroupsModels;

namespace Assets.Scripts
{
    public class NetworkServer
    {
        /// <summary>
        /// Parallel per-slot arrays indexed by player slot; the constructor sizes each array it
        /// allocates to MaxClients, so with the default of 16 the valid slots run 0 to 15.
        /// </summary>
        public class AllClientInfo
        {
            public bool[] ClientsConnected;
            public bool[] ClientsReady;
            public bool[] ClientLagging;
            public string[] ClientsGUID;
            public int[] ClientsIDWebRtc;
        }

        public AllClientInfo ClientInfo;

        /// <summary>
        /// Static and read only when the constructor allocates the slot arrays; changing it after a
        /// server exists does not resize arrays already created.
        /// </summary>
        public static int MaxClients = 16;

        /// <summary>
        /// Read only by ReportThrottles, where it is printed as TrCount.
        /// </summary>
        private int TransmitCount = 0;     // Increment every packet that is transmitted, for sanity checking of queues status

        /// <summary>
        /// Overwritten by every constructor call, so code reading this static sees the most
        /// recently constructed server.
        /// </summary>
        public static NetworkServer networkServer;

        GameController gameController;

        /// <summary>
        /// Carries the actual room traffic; nearly every public method below is a one-line
        /// delegation to it.
        /// </summary>
        RoomServerContext roomContext;

        /// <summary>
        /// Order matters: ClientInfo and its arrays are filled before RoomServerContext is built
        /// with this, so the context receives a server whose slot arrays already exist.
        /// </summary>
        public NetworkServer(GameController controller)
        {
            networkServer = this;

            gameController = controller;

            ClientInfo = new AllClientInfo();
            ClientInfo.ClientsConnected = new bool[MaxClients];         // is the client still connected
            ClientInfo.ClientsReady = new bool[MaxClients];             // is the client ready to start, has sent READY to server
            ClientInfo.ClientsGUID = new string[MaxClients];            // GUID that server sent back on RegisterClient
            ClientInfo.ClientsIDWebRtc = new int[MaxClients];           // WebRTC client ID Tflying server uses to create a ship for a client

            roomContext = new RoomServerContext(this);
        }

        /// <summary>
        /// Broadcasts a set-name message to all clients, using the default transmit flags of
        /// TransmitMessageToAllClients.
        /// </summary>
        public void SendNameSet(string prefix, int playerIdx = -1)
        {
            string cmdName = Messages.cmdSetName;
            string msgStr;
            // Only exactly -1 selects the own-name form; any other negative index such as -2 takes
            // the indexed branch, producing text like magic:cmd,-2:name.
            if (playerIdx == -1)
            {
                msgStr = string.Format("{0}:{1}:{2}", GameParameters.messageMagic, cmdName, prefix);      // set my own name, typically happens at game startup
            }
            else
            {
                // For example, playerIdx 3 and prefix Ace give <magic>:<cmdSetName>,3:Ace, with a
                // comma before the index and a colon before the name.
                msgStr = string.Format("{0}:{1},{2}:{3}", GameParameters.messageMagic, cmdName, playerIdx, prefix);     // sending another player's name
            }
            TransmitMessageToAllClients(msgStr);

            // The GUID lookup is bounds-checked, so -1 or any out-of-range index logs an empty
            // GUID instead of throwing IndexOutOfRangeException.
            Debug.Log(string.Format("NetworkServer sent header:{0} string:{1} playerIdx:{2} GUID:{3}", cmdName, prefix, playerIdx, playerIdx >= 0 && playerIdx < ClientInfo.ClientsGUID.Length ? ClientInfo.ClientsGUID[playerIdx] : string.Empty));
        }

        // read from all clients and handle state changes
        public void FixedUpdate()
        {
            roomContext.FixedUpdate();      // handle server message traffic
        }

        /// <summary>
        /// Passes the id straight to the room context; no check on the id is made here.
        /// </summary>
        public void RequestFireEvent(int id)
        {
            roomContext.HandleFireRequest(id);
        }

        public void SendBeginGame()
        {
            roomContext.BeginGame();
        }

        /// <summary>
        /// Sends one command to a single player slot; useUDP and containsDebug are forwarded
        /// unchanged.
        /// </summary>
        public void TransmitCmdToOneClient(int playerId, ObjectControlCommand occ, bool useUDP = false, bool containsDebug = false)
        {
            roomContext.TransmitCmdToOneClient(playerId, occ, useUDP, containsDebug);
        }

        public void TransmitMessageToOneClient(int playerId, string msgStr, bool useUDP = false)
        {
            // The useUDP flag is handed on as the context's reliable argument, the same mapping
            // TransmitMessageToAllClients uses.
            roomContext.TransmitMessage(msgStr, playerId, reliable: useUDP);
        }

        public void TransmitMessageToAllClients(string msgStr, bool useUDP = false, bool dropIfLagging = false)
        {
            // dropIfLagging reaches the context only through this all-clients path; the
            // single-client variant has no such option.
            roomContext.TransmitMessage(msgStr, playerIdx: -1, reliable : useUDP, dropIfLagging: dropIfLagging);      // negative playerID means everyone
        }

        // called for each outgoing packet to each client
        // determines if we are sending UDP or TCP and whether there is any fake loss and does some stats collection
        public void TransmitCmdToAllClients(ObjectControlCommand occ, bool udp = false, bool ContainsDebug = false)
        {
            roomContext.TransmitCmdToAllClients(occ, udp, ContainsDebug);
        }

        public void SendClientsServerRoom(int playerIdx = -1)
        {
        }

        /// <summary>
        /// Builds one diagnostic line: the transmit throttle text, then TrCount with the local
        /// counter, then the receive throttle text, joined by spaces.
        /// </summary>
        public string ReportThrottles()
        {
            return roomContext.GetTransmitThrottleString() + " TrCount:" + TransmitCount + " " + roomContext.GetReceiveThrottleString();
        }



        // This is how server handles messages from clients
        public void HandleMessage(int playerIdx, string msgStr, int connectionId = -1, bool fromWebRTC = false)
        {
            string[] message;

            // Only strings shorter than OccMinimumLength are screened here; longer strings skip
            // the magic check and go straight to JSON parsing below.
            if (msgStr.Length < Messages.OccMinimumLength)      // message too short
            {
                message = msgStr.Split(new char[] { ':' });

                // Assume handshake is the shortest message
                if (message[0] != GameParameters.messageMagic || message.Length < 2)
                {
                    Debug.Log("NetworkServer Unknown message: " + msgStr);
                    return;
                }
            }


            int clientID;
            try
            {
                // The id is reinterpreted as unsigned and reduced modulo Int32.MaxValue so the
                // result fits a non-negative int. Example: -1 becomes 4294967295, and 4294967295 %
                // 2147483647 leaves 1; any non-negative id below Int32.MaxValue comes out
                // unchanged.
                clientID = ((int)((uint)connectionId % Int32.MaxValue));             // convention is that connectionId is webrtc id
            }
            catch
            {
                clientID = -1;
            }


            // CreateFromSerial throws when the text does not yield a command in range, and nothing
            // here catches it, so the exception reaches this method's caller and
            // ReceiveCmdFromClient is not reached.
            ObjectControlCommand OCC = ObjectControlCommand.CreateFromSerial(msgStr);
            roomContext.ReceiveCmdFromClient(OCC, playerIdx, clientID, msgStr);      // handle a message from a click that contains a ObjectControlCommand

            return;
        }

        /// <summary>
        /// Decodes dataSize bytes starting at index as UTF-8 and passes the text to HandleMessage.
        /// ArraySegment throws an argument exception when index and dataSize run past the buffer;
        /// ToArray copies just that span before decoding.
        /// </summary>
        public void RxDataMsg(int playerId, int connectionId, byte[] RxBuffer, int index, int dataSize, bool fromWebRTC)
        {
            var msgBytes = new ArraySegment<byte>(RxBuffer, index, dataSize);
            HandleMessage(playerId, Encoding.UTF8.GetString(msgBytes.ToArray()), connectionId, fromWebRTC);
        }


        public void HandleEnd()
        {
            roomContext.HandleEnd();
        }

        /// <summary>
        /// Frames the text as term prefix, then packet type, then a colon, then the original text,
        /// so type T gives &lt;cmdTermPrefix&gt;T:&lt;msg&gt;; it is always sent with reliable set
        /// to true and no player index is named.
        /// </summary>
        public void SendBroadcastMsg(string msgStr)
        {
            string packetType = Broadcast.GetPacketType(msgStr);

            roomContext.TransmitMessage(Messages.cmdTermPrefix + packetType + ":" + msgStr, reliable: true);
        }

        /// <summary>
        /// True while the room's client count is strictly below its spectator limit; once the two
        /// are equal no slot is reported.
        /// </summary>
        public bool IsSpectateSlotsAvailable()
        {
            return roomContext.GetClientCount() < roomContext.GetMaxSpectators();
        }

        // called when the game creator hits the "Leave Game" button
        public void DisconnectAllClients()
        {
            // Only the room context is told; the ClientInfo arrays held here are not cleared by
            // this call.
            roomContext.DisconnectAllClients();
        }
    };
    /// <summary>
    /// One message type for every command: Command picks the meaning, and each constructor sets its
    /// kind's members while resetting the others to neutral values. Json.NET writes and reads it;
    /// collection members are held by reference, so commands built from one another share
    /// dictionaries, arrays and nested snapshots.
    /// </summary>
    [DataContract]
    public class ObjectControlCommand
    {
        /// <summary>
        /// Red and safe zone targets carried in sync commands through the redZoneInfo parameter; a
        /// new instance has every vector and the time at zero.
        /// </summary>
        public class RedZoneInfoClass
        {
            [DataMember]
            public float ZoneTime;      // time, as asteroids counts its it, to determine danger growth

            [DataMember]
            public Vector2 RedZonePosition;	    // target position of the center of the red zone

            [DataMember]
            public Vector2 RedZoneScale;        // target size of red zone

            [DataMember]
            public Vector2 SafeZonePosition;    // target position of safe zone

            [DataMember]
            public Vector2 SafeZoneScale;       // target size of safe zone

            public RedZoneInfoClass()
            {
                RedZonePosition = Vector2.zero;
                RedZoneScale = Vector2.zero;
                SafeZonePosition = Vector2.zero;
                SafeZoneScale = Vector2.zero;
                ZoneTime = 0;
            }
        }

        /// <summary>
        /// Kill counts indexed by ship id, sized GameParameters.MaxShips; the constructor allocates
        /// the array and zeroes each entry.
        /// </summary>
        public class PlayerStatsClass
        {
            [DataMember]
            public int[] PlayerKillsById;
            
            public PlayerStatsClass()
            {
                PlayerKillsById = new int[GameParameters.MaxShips];
                for(int i = 0; i < GameParameters.MaxShips; i++)
                {
                    PlayerKillsById[i] = 0;
                }
            }
        }

        /// <summary>
        /// Type and position of one buff in space, with the position held as the two floats x and y
        /// and exposed as a Vector2 through position.
        /// </summary>
        public class BuffStatusClass
        {
            [DataMember]
            public Buff.BuffType buffType
            {
                get; 
                set;
            }

            [DataMember]
            private float x;        // position strictly for networking
            [DataMember]
            private float y;

            /// <summary>
            /// Each get builds a new Vector2 value, so writing position.x = 1 does not compile;
            /// assign a whole Vector2 to move the buff.
            /// </summary>
            public Vector2 position
            {
                get
                {
                    return new Vector2(x, y);
                }
                set
                {
                    x = value.x;
                    y = value.y;
                }
            }

            /// <summary>
            /// Marked as the constructor Json.NET uses when reading a buff; the int is cast to
            /// Buff.BuffType without a range check, so a number outside the enum yields an unnamed
            /// enum value.
            /// </summary>
            [JsonConstructor]
            private BuffStatusClass(int ibuffType, float xx, float yy)
            {
                buffType = (Buff.BuffType)ibuffType;
                x = xx;
                y = yy;
            }

            /// <summary>
            /// Snapshots the live buff's type and position once at construction; later moves of
            /// that buff are not reflected here.
            /// </summary>
            public BuffStatusClass(Buff buff)
            {
                buffType = buff.buffType;
                position = buff.GetPosition();
            }
        }


        /// <summary>
        /// Per-crystal state for sync commands: position as the floats x and y, the Deadly flag,
        /// TimeToBecomeDeadly and KillerId.
        /// </summary>
        public class CrystalStatusClass
        {
            [DataMember]
            public float x;     // make this a vector with one field so JSON library can digest it
            [DataMember]
            public float y;

            [DataMember]
            public bool Deadly;

            [DataMember]
            public float TimeToBecomeDeadly;


            [DataMember]
            public int KillerId;

            /// <summary>
            /// Private default giving a zero position, Deadly false, TimeToBecomeDeadly -1 and
            /// KillerId -3; it is callable only from inside the class or through reflection.
            /// </summary>
            private CrystalStatusClass()
            {
                x = 0;
                y = 0;
                Deadly = false;
                TimeToBecomeDeadly = -1;
                KillerId = -3;
            }

            public CrystalStatusClass(Vector2 position, bool deadly, float timeToBecomeDeadly, int killerId)
            {
                x = position.x;
                y = position.y;
                Deadly = deadly;
                TimeToBecomeDeadly = timeToBecomeDeadly;
                KillerId = killerId;
            }
        }

        /// <summary>
        /// Per-object change record, keyed by object id when placed in AsteroidsChanges.
        /// </summary>
        public class SpaceObjedctStatusClass
        {
            public enum AsteroidState
            {
                Active,
                Destroyed
            };

            [DataMember]
            public float Health { get; set; }

            [DataMember]
            public int SpaceObjectId { get; set; }

            [DataMember]
            public Vector2 Position { get; set; }

            [DataMember]
            public float Spin { get; set; }

            [DataMember]
            public Vector2 Velocity { get; set; }

            [DataMember]
            public Vector2 Scale { get; set; }

            [DataMember]
            public AsteroidState State { get; set; }   // asteroid change cmd if AsteroidStroidState.Destroyed

            [DataMember]
            public SpaceObject.AsteroidType asteroidType { get; set; }

            [DataMember]
            public int AncestorSpaceObjectId { get; set; }

            /// <summary>
            /// Full state for one object; when omitted, the trailing arguments default to Active,
            /// AsteroidNone and ancestor id -1.
            /// </summary>
            [JsonConstructor]
            public SpaceObjedctStatusClass(int spaceObjectId, Vector2 position, Vector2 scale, float spin, Vector2 velocity, float health, AsteroidState state = AsteroidState.Active, SpaceObject.AsteroidType asteroidType = SpaceObject.AsteroidType.AsteroidNone, int ancestorSpaceObjectId = -1)
            {
                SpaceObjectId = spaceObjectId;
                Position = position;
                Spin = spin;
                Velocity = velocity;
                Scale = scale;
                State = state;
                Health = health;
                this.asteroidType = asteroidType;
                this.AncestorSpaceObjectId = ancestorSpaceObjectId;
            }

            /// <summary>
            /// Only the id is meaningful in this form; every other value is zero or none, and
            /// AncestorSpaceObjectId is 0 rather than the -1 default of the full constructor.
            /// </summary>
            public SpaceObjedctStatusClass(int spaceObjectId)            // for pickups
            {
                SpaceObjectId = spaceObjectId;
                Position = Vector2.zero;
                Spin = 0;
                Velocity = Vector2.zero;
                Scale = Vector2.zero;
                State = SpaceObjedctStatusClass.AsteroidState.Destroyed;         // hack so don't clog network with info about Pickups
                Health = 0;

                asteroidType = SpaceObject.AsteroidType.AsteroidNone;
                AncestorSpaceObjectId = 0;
            }
        }
        
        /// <summary>
        /// Per-ship snapshot, used both as one ship's CurrentPostion and as the values of
        /// AllPositions; ValidEntry tells whether an entry holds real data.
        /// </summary>
        public class AllShipsPositionsClass
        {
            [DataMember]
            public ObjectControlCommand.WeaponSelectedEnum Weapon;      // better be first to get exposed in tsv report

            [DataMember]
            public Buff.BuffType[] Buffs;

            /// <summary>
            /// Unlike the members around them, BuffsInventory and NextBuffSlot carry no DataMember
            /// attribute.
            /// </summary>
            public List<Buff.BuffType> BuffsInventory;
            public int NextBuffSlot;

            [DataMember]
            public bool ValidEntry;
            [DataMember]
            public bool GodMode;
            [DataMember]
            public ObjectControlCommand.ThrusterStateEnum ThrusterState;       // better be 2nd for packing to 32 bit boundary
            [DataMember]    // ship rendering
            public bool Boosting;
            [DataMember]
            public string DebugInfo;       // track for debugging purposes


            [DataMember]
            public Vector2 Position;
            [DataMember]    // ship rendering
            public float Angle;
            [DataMember]    // ship rendering
            public Vector2 Velocity;
            [DataMember]    // ship rendering
            public float Spin;

            [DataMember]
            public float Health;
            [DataMember]
            public float Shields;

            [DataMember]
            public int Energy { get; set; }     // an amount of integer energy earned and spent, max amount in Player.MaxEnergy, starts at 0 for each new game.
            [DataMember]
            public float EnergyEarned { get; set; } // an accumulator for fractional energy earned by having ship alive for a period of time.

            /// <summary>
            /// Empty entry: ValidEntry false, numbers zero, buff collections null and NextBuffSlot
            /// -1; Spin is not assigned and keeps its default 0.
            /// </summary>
            public AllShipsPositionsClass()
            {
                ValidEntry = false;
                Position = Vector2.zero;
                Health = 0;
                Shields = 0;
                Angle = 0;
                Energy = 0;
                DebugInfo = string.Empty;
                Velocity = Vector2.zero;
                ThrusterState = ObjectControlCommand.ThrusterStateEnum.OFF;
                Weapon = ObjectControlCommand.WeaponSelectedEnum.None;

                Buffs = null;
                BuffsInventory = null;
                NextBuffSlot = -1;
                EnergyEarned = 0;
                GodMode = false;
                Boosting = false;
            }

            /// <summary>
            /// Filled entry: ValidEntry becomes true and DebugInfo starts empty; buffs and
            /// buffsInventory are stored by reference, so later edits by the caller show up in this
            /// entry.
            /// </summary>
            public AllShipsPositionsClass(Vector2 position, float health, int energy, float energyEarned, float shields, float angle, Vector2 velocity, 
                ObjectControlCommand.ThrusterStateEnum thrusterState, Buff.BuffType[] buffs, int nextBuffSlot, ObjectControlCommand.WeaponSelectedEnum weapon, float spin,
                bool godMode, bool boosting, List<Buff.BuffType> buffsInventory)
            {
                ValidEntry = true;
                Position = position;
                Health = health;
                Shields = shields;
                Angle = angle;
                Velocity = velocity;
                Spin = spin;

                Energy = energy;
                EnergyEarned = energyEarned;

                DebugInfo = string.Empty;
                ThrusterState = thrusterState;
                Weapon = weapon;
                Buffs = buffs;
                BuffsInventory = buffsInventory;
                NextBuffSlot = nextBuffSlot;

                Boosting = boosting;
                GodMode = godMode;
            }

            /// <summary>
            /// One-line dump led by $V: and ValidEntry; Buffs, BuffsInventory and NextBuffSlot are
            /// not included.
            /// </summary>
            public override string ToString()
            {
                return string.Format("$V: {0} godMode {1} Pos {2} Angle {3} Vel {4} Spin {5} Health {6} Energy {7} EnergyEarned {8} Shields {9} DebugInfo {10} Thruster {11} Weapon {12} Boosting {13}", ValidEntry,
                    GodMode, Position, Angle, Velocity, Spin, Health, Energy, EnergyEarned, Shields, DebugInfo, ThrusterState, Weapon, Boosting);
            }
        };

        /// <summary>
        /// Four distinct values, OFF 0, LEFT 1, RIGHT 2 and STRAIGHT 3; the last four names are
        /// aliases, so Neutral == OFF and ThrustersOn == STRAIGHT compare equal and cannot be told
        /// apart at runtime.
        /// </summary>
        public enum ThrusterStateEnum
        {
            OFF,
            LEFT,
            RIGHT,
            STRAIGHT,
            Neutral = OFF,
            Forward = STRAIGHT,
            ThrustersOff = OFF,
            ThrustersOn = STRAIGHT
        };

        /// <summary>
        /// None is 0 and is what a new empty ship entry starts with.
        /// </summary>
        public enum WeaponSelectedEnum
        {
            None,
            SingleShot,
            Triblaster
        };

        // This needs to sorted so server actions come before client messages for the same command (usually based on subject matter)
		public enum eCommand
		{
			/// <summary>
			/// CreateFromSerial presets this before parsing, so a string with no Command field or
			/// one that fails to parse keeps Missing and is then rejected.
			/// </summary>
			Missing = -1,
			None = 0,
			PerformMovement = 1,
			CreateShip = 2,

			Destroy = 3,
            SetPlayerShipNumber = 4,            // used internally to Client for setting Client MyId
            SyncClients = 5,                    // Server to Client to force sync of client state with server (mostly inventory related)
            FireOnly = 6,
            
            KeepAlive = 8,                      // client will continue to send these messages at most N seconds intervals, and keep a keepalive state variable.
            CenterAllShps = 9,
            ToggleAI = 10,
            ForceGameStart = 11,
            StopCurrentGame = 12,
            StopServer = 13,
            RequestGodMode = 14,
            ToggleAIPacifist = 15,

            StartPlayfieldClosure = 16,
            SyncRedZone = 17,                   // triggers clients start playfield closure and allows them to occassionally resync position with server

            ReportDamage = 18,

            DestroyCollision = 19,              // client has determined it has collided
            DestroyCollisionBounceBuff = 20,

            ShipHasSpectator = 21,              // dynamically tells clients they have a spectator

            RequestKillMe = 22,                 // client menu item to commit seppuku
            RequestDoomMode = 23,               // client requesting doom mode
            RequestPauseGameToggle = 24,       // pause request

            RequestFreighterSpawn = 25,
            RequestSyncBubbleOff = 26,          // client requesting to stop sync bubble
            RequestSyncBubbleOn = 27,           // client requesting to start or remain in sync bubble
            /// <summary>
            /// Upper sentinel: CreateFromSerial accepts only values strictly between None and this
            /// one, that is 1 through 27.
            /// </summary>
            AlwaysLastCmd = 28,
        };

		/// <summary>
		/// NaN in x marks the position; NaN compares unequal to every value, itself included, so
		/// test it with float.IsNaN rather than ==.
		/// </summary>
		public static Vector3 InvalidPosition = new Vector3(float.NaN, 0, 0);
		
		/// <summary>
		/// Parses a command and then checks Command. Because Deserialize logs and swallows its own
		/// errors, unparseable text leaves Command at Missing and reaches the throw below, as does
		/// text whose Command is 0 or 28.
		/// </summary>
		public static ObjectControlCommand CreateFromSerial(string json)
		{
			ObjectControlCommand ret = new ObjectControlCommand();
			ret.Command = ObjectControlCommand.eCommand.Missing;
			ret.Deserialize(json);
			
			if ( ret.Command <= eCommand.None || ret.Command >= eCommand.AlwaysLastCmd )
			{
				throw new System.Exception(string.Format("Bad occ Command: {0}", ret.Command));
			}
			
			return ret;
		}
		
        /// <summary>
        /// Indented JSON via Json.NET; reference loops are skipped instead of raising a
        /// serialization error.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        /// <summary>
        /// Parses into a temporary instance and copies every member from it into this object, so
        /// callers holding this reference see the new values. A parse failure, or a null result
        /// from the JSON text null, throws before the first copy, so the error is logged with the
        /// input and this object is left unchanged.
        /// </summary>
        public void Deserialize(string jsonString)
        {
            try
            {
                ObjectControlCommand result = JsonConvert.DeserializeObject<ObjectControlCommand>(jsonString);            

                ThrusterState = result.ThrusterState;
                ReverseInput = result.ReverseInput;
                RotateRightInput = result.RotateRightInput;
                RotateLeftInput = result.RotateLeftInput;
                FireInput = result.FireInput;                
                BoostInput = result.BoostInput;
                SpaceObjectId = result.SpaceObjectId;
                Command = result.Command;
                X = result.X;
                Y = result.Y;
                Rotation = result.Rotation;
                ControlShipAI = result.ControlShipAI;
                KillersId = result.KillersId;
                AllPositions = result.AllPositions;
                SequenceNumber = result.SequenceNumber;
                CurrentPostion = result.CurrentPostion;
                RedZoneInfo = result.RedZoneInfo;
                RandomSeed = result.RandomSeed;
                AsteroidsChanges = result.AsteroidsChanges;
                Damage = result.Damage;
                PlayerStats = result.PlayerStats;
                AllCrystalStatus = result.AllCrystalStatus;
                BuffsStatusInSpace = result.BuffsStatusInSpace;
                ActiveShips = result.ActiveShips;
                DoomModeInfo = result.DoomModeInfo;
                RespawnTimers = result.RespawnTimers;
                DeadAsteroids = result.DeadAsteroids;
                ShipsAlive = result.ShipsAlive;
                PauseGame = result.PauseGame;
                MidgroundMap = result.MidgroundMap;
                // An empty Bounties array is stored as null, so readers see null both when the
                // field was absent and when it was empty; a non-empty array is kept as parsed.
                if (result.Bounties != null && result.Bounties.Length < 1)
                {
                    Bounties = null;
                }
                else
                {
                    Bounties = result.Bounties;
                }
            }
            catch (Exception ex)
            {
                LogHandler.LogError(string.Format("Deserialize exception {0} FOR: {1}", ex, jsonString));
            }
        }

        /// <summary>
        /// ThrusterState and the reverse and rotate inputs have private setters and change only
        /// through constructors or Deserialize; FireInput and BoostInput below are publicly
        /// settable.
        /// </summary>
        [DataMember]
        public ThrusterStateEnum ThrusterState
        {
            get;
            private set;
        }

        [DataMember]
        public bool ReverseInput
        {
            get;
            private set;
        }

        [DataMember]
        public bool RotateRightInput
        {
            get;
            private set;
        }

        [DataMember]
        public bool RotateLeftInput
        {
            get;
            private set;
        }

        [DataMember]
        public bool FireInput
        {
            get;
            set;
        }

        [DataMember]
        public bool BoostInput
        {
            get;
            set;
        }

        #region Server->Client ObjectControlCommands

        [DataMember]
        public List<MidgroundAssetInfo> MidgroundMap
        {
            get;
            set;
        }

        /// <summary>
        /// Subject object id. The blank constructor uses -99, the sync form -1 and the command-only
        /// form -2; other forms take the caller's id.
        /// </summary>
        [DataMember]
        public int SpaceObjectId
        {
            get;
            private set;
        }

        /// <summary>
        /// Decides which other members carry data; it changes only through constructors or
        /// Deserialize.
        /// </summary>
        [DataMember]
        public eCommand Command
        {
            get;
            private set;
        }

        // when all ships die by destoy or all dropping out, implies Red Zone is active, track it for the client
        [DataMember]
        public float DoomModeInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Defaults differ by form: -1 in the blank, movement, create and sync forms, 0 in the
        /// damage and command-only forms, and the spaceObjectId itself in the two-argument
        /// id-and-command form.
        /// </summary>
        [DataMember]
        public int KillersId
        {
            get;
            private set;
        }

        // when Command = CreateShip -- client passes non-valid value (InvalidSequence) and server provides valid value explicitly
        [DataMember]
        public int SequenceNumber
        {
            get;
            private set;
        }

        // Command = CreateShip
        // Command = Destroy, SpaceObjectId to identify the ship to Destroy

        /* Packets for joining clients, first packet of each game only
         * Command = CreateShip
         * Command = CreateRock
         * ...
         * Command = CreateRock
         * Command = CreateCrystal
         * ...
         * Command = CreateCrystal
         * 
         * Command = PerformMovement (typ. 3x/sec)
         */
        [DataMember]
        public bool ControlShipAI
        {
            get;
            set;
        }

        /// <summary>
        /// X and Y carry a spawn position only in the CreateShip constructor; every other
        /// constructor except the copy zeroes them.
        /// </summary>
        [DataMember]
        public float X
        {
            get;
            private set;
        }

        [DataMember]
        public float Y
        {
            get;
            private set;
        }

        [DataMember]
        public float Rotation
        {
            get;
            private set;
        }

        /// <summary>
        /// Non-zero only through the ReportDamage constructor, Deserialize or copying.
        /// </summary>
        [DataMember]
        public float Damage
        {
            get;
            private set;
        }

        // SyncClients OCC data

        [DataMember]
        public Dictionary<int, BuffStatusClass> BuffsStatusInSpace
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by the sync constructor and cleared together with DeadAsteroids by
        /// ClearAsteroidChanges.
        /// </summary>
        [DataMember]
        public Dictionary<int, SpaceObjedctStatusClass> AsteroidsChanges
        {
            get;
            private set;
        }

        /// <summary>
        /// Drops this command's references only; the dictionary and list themselves are untouched,
        /// so a clone made earlier still holds and serializes them.
        /// </summary>
        public void ClearAsteroidChanges()
        {
            AsteroidsChanges = null;
            DeadAsteroids = null;
        }

        [DataMember]
        public Dictionary<int, CrystalStatusClass> AllCrystalStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Ship snapshots keyed by ship id; null in every constructor except the sync and copy
        /// forms, otherwise filled only by Deserialize.
        /// </summary>
        [DataMember]
        public Dictionary<int, AllShipsPositionsClass> AllPositions
        {
            get;
            private set;
        }

        [DataMember]
        public int[] ActiveShips                // boolean array list of currently active ships
        {
            get;
            private set;
        }

        [DataMember]
        public Dictionary<int, int> RespawnTimers
        {
            get;
            private set;
        }

        /// <summary>
        /// Single-ship snapshot set by the PerformMovement constructor; the other constructors
        /// except the copy leave it null.
        /// </summary>
        [DataMember]
        public AllShipsPositionsClass CurrentPostion
        {
            get;
            private set;
        }

        [DataMember]
        public PlayerStatsClass PlayerStats
        {
            get;
            private set;
        }

        // used in Server->Client messages only
        // Command = SyncRedZone
        [DataMember]
        public RedZoneInfoClass RedZoneInfo;

        // used in Server->Client messages only
        // Command = SynchClients
        [DataMember]
        public int RandomSeed;

        [DataMember]
        public List<int> DeadAsteroids;

        /// <summary>
        /// Set only by the sync constructor, the copy constructor and Deserialize; the other
        /// constructors leave it at its default 0.
        /// </summary>
        [DataMember]
        public int ShipsAlive;

        /// <summary>
        /// In sync commands this is read from the static GameController.PauseGame when the command
        /// is built, not when it is sent.
        /// </summary>
        [DataMember]
        public bool PauseGame;

        [DataMember]
        public int[] Bounties
        {
            get;
            private set;
        }

    #endregion


    /// <summary>
    /// Same effect as assigning false to FireInput, whose setter is public as well.
    /// </summary>
    public void DeactivateFireInput()
        {
            FireInput = false;
        }

        /// <summary>
        /// Short-circuits: a negative id returns false before the dictionary is touched; otherwise
        /// AllPositions must be non-null, and the entry must exist with ValidEntry true. The
        /// parameter shadows the SpaceObjectId property inside this method.
        /// </summary>
        public bool IsAllPositionValidForShip(int SpaceObjectId)
        {
            return SpaceObjectId >= 0 
                && AllPositions.ContainsKey(SpaceObjectId) 
                && AllPositions[SpaceObjectId].ValidEntry;
        }

        /// <summary>
        /// The key must be present, as IsAllPositionValidForShip checks; a missing key throws
        /// KeyNotFoundException. The entry is a shared reference, so every command holding the same
        /// dictionary sees the change.
        /// </summary>
        public void MarkThisAllPositionInvalid(int SpaceObjectId)
        {
            AllPositions[SpaceObjectId].ValidEntry = false;
        }


        // generate a default ObjectControlCommand so you don't end up with NULL strings if the string is missing fields
        public ObjectControlCommand()
        {
            // Members not assigned here, such as ReverseInput, ShipsAlive, Bounties and the
            // crystal and buff maps, keep their type defaults of false, 0 or null.
            ThrusterState = ThrusterStateEnum.OFF;
            RotateRightInput = false;
            RotateLeftInput = false;
            FireInput = false;
            BoostInput = false;
            // Json.NET builds Deserialize's temporary through this public parameterless
            // constructor, so parsed JSON lacking SpaceObjectId ends up with -99.
            SpaceObjectId = -99;
            Command = eCommand.None;
            X = 0;
            Y = 0;
            Rotation = 0;
            ControlShipAI = false;
            KillersId = -1;
            AllPositions = null;
            CurrentPostion = null;
            RedZoneInfo = null;
            SequenceNumber = 0;
            RandomSeed = 0;
            AsteroidsChanges = null;
            Damage = 0;
            PlayerStats = null;
            ActiveShips = null;
            DoomModeInfo = 0;
            RespawnTimers = null;
            DeadAsteroids = null;
            PauseGame = false;
            MidgroundMap = null;
        }


        /// <summary>
        /// Movement form: Command is PerformMovement, CurrentPostion carries the ship snapshot and
        /// each input flag defaults to off.
        /// </summary>
        public ObjectControlCommand(int spaceObjectId, AllShipsPositionsClass currentPostion, 
            ThrusterStateEnum thrusterState = ThrusterStateEnum.OFF,
            bool reverseInput = false, bool rotateRightInput = false, bool rotateLeftInput = false, bool fireInput = false, bool boostInput = false)
        {
            ThrusterState = thrusterState;
            ReverseInput = reverseInput;
            RotateRightInput = rotateRightInput;
            RotateLeftInput = rotateLeftInput;
            FireInput = fireInput;
            BoostInput = boostInput;
            SpaceObjectId = spaceObjectId;
            Command = eCommand.PerformMovement;
            X = 0;
            Y = 0;
            Rotation = 0;
            ControlShipAI = false;
            KillersId = -1;
            AllPositions = null;
            SequenceNumber = 0;
            CurrentPostion = currentPostion;
            RedZoneInfo = null;
            RandomSeed = 0;
            AsteroidsChanges = null;
            Damage = 0;
            PlayerStats = null;
            AllCrystalStatus = null;
            ActiveShips = null;
            DoomModeInfo = 0;
            DeadAsteroids = null;
            RespawnTimers = null;
            PauseGame = false;
            MidgroundMap = null;
        }

        /// <summary>
        /// The only public way to change SequenceNumber after construction; clones start at 0.
        /// </summary>
        public void SetSequenceNumber(int seq)
        {
            SequenceNumber = seq;
        }

        /// <summary>
        /// CreateShip form carrying the spawn X and Y and the midground map list by reference.
        /// </summary>
        public ObjectControlCommand(int spaceObjectId, float x, float y, List<MidgroundAssetInfo> midgroundMap, int randomSeed = int.MinValue)
        {
            ThrusterState = ThrusterStateEnum.OFF;
            ReverseInput = false;
            RotateRightInput = false;
            RotateLeftInput = false;
            FireInput = false;
            BoostInput = false;
            SpaceObjectId = spaceObjectId;
            Command = eCommand.CreateShip;
            X = x;
            Y = y;
            Rotation = 0;
            ControlShipAI = false;
            KillersId = -1;
            AllPositions = null;
            CurrentPostion = null;
            RedZoneInfo = null;
            SequenceNumber = 0;
            // int.MinValue means no seed was given: the conditional then reads RandomSeed, still
            // its default 0 at this point, so the seed stays 0; any other value, for example 42,
            // is stored as is.
            RandomSeed = randomSeed != int.MinValue ? randomSeed : RandomSeed;
            AsteroidsChanges = null;
            Damage = 0;
            PlayerStats = null;
            AllCrystalStatus = null;
            BuffsStatusInSpace = null;
            ActiveShips = null;
            DoomModeInfo = 0;
            DeadAsteroids = null;
            RespawnTimers = null;
            PauseGame = false;
            MidgroundMap = midgroundMap;
        }

        // Server->Client sync command.
        public ObjectControlCommand(float doomModeInfo, Dictionary<int, AllShipsPositionsClass> positions, int[] activeShips,
            List<int> deadAsteroids, Dictionary<int, SpaceObjedctStatusClass> asteroidsChanges, int Seq, PlayerStatsClass playerStats, Dictionary<int, CrystalStatusClass> allCrystalStatus,
            Dictionary<int, BuffStatusClass> buffsStatusInSpace, RedZoneInfoClass redZoneInfo, Dictionary<int, int> respawnTimers,
            int shipsAlive, int[] bounties)
        {
            // All collections and snapshot objects are stored by reference, so changes the caller
            // makes before the command is serialized appear in the sent data.
            ThrusterState = ThrusterStateEnum.OFF;
            ReverseInput = false;
            RotateRightInput = false;
            RotateLeftInput = false;
            FireInput = false;
            BoostInput = false;
            SpaceObjectId = -1;
            Command = eCommand.SyncClients;
            X = 0;
            Y = 0;
            Rotation = 0;
            ControlShipAI = false;
            KillersId = -1;
            ActiveShips = activeShips;
            AllPositions = positions;
            CurrentPostion = null;
            PlayerStats = playerStats;
            AllCrystalStatus = allCrystalStatus;
            BuffsStatusInSpace = buffsStatusInSpace;
            RedZoneInfo = redZoneInfo;
            SequenceNumber = Seq;
            RandomSeed = 0;
            AsteroidsChanges = asteroidsChanges;
            Damage = 0;
            DoomModeInfo = doomModeInfo;
            RespawnTimers = respawnTimers;
            DeadAsteroids = deadAsteroids;
            ShipsAlive = shipsAlive;
            Bounties = bounties;
            PauseGame = GameController.PauseGame;
            MidgroundMap = null;
        }


        // Client-side ReportDamage change to observer ship.
        public ObjectControlCommand(int spaceObjectId, float damage)
        {
            ThrusterState = ThrusterStateEnum.OFF;
            ReverseInput = false;
            RotateRightInput = false;
            RotateLeftInput = false;
            FireInput = false;
            BoostInput = false;
            SpaceObjectId = spaceObjectId;
            Command = eCommand.ReportDamage;
            X = 0;
            Y = 0;
            Rotation = 0;
            ControlShipAI = false;
            KillersId = 0;
            AllPositions = null;
            CurrentPostion = null;
            SequenceNumber = 0;
            RedZoneInfo = null;
            RandomSeed = 0;
            AsteroidsChanges = null;
            Damage = damage;
            PlayerStats = null;
            AllCrystalStatus = null;
            BuffsStatusInSpace = null;
            ActiveShips = null;
            DoomModeInfo = 0;
            RespawnTimers = null;
            DeadAsteroids = null;
            PauseGame = false;
            MidgroundMap = null;
        }

        // Client-side command to server, like "open the red zone already"
        public ObjectControlCommand(int spaceObjectId, eCommand command)
        {
            ThrusterState = ThrusterStateEnum.OFF;
            ReverseInput = false;
            RotateRightInput = false;
            RotateLeftInput = false;
            FireInput = false;
            BoostInput = false;
            SpaceObjectId = spaceObjectId;
            Command = command;
            X = 0;
            Y = 0;
            Rotation = 0;
            ControlShipAI = false;
            // KillersId copies spaceObjectId in this form. A call with exactly two arguments binds
            // here, not to the three-argument overload below, because C# prefers the candidate
            // that needs no default arguments.
            KillersId = spaceObjectId;
            AllPositions = null;
            CurrentPostion = null;
            SequenceNumber = 0;
            RedZoneInfo = null;
            RandomSeed = 0;
            AsteroidsChanges = null;
            Damage = 0;
            PlayerStats = null;
            AllCrystalStatus = null;
            BuffsStatusInSpace = null;
            ActiveShips = null;
            DoomModeInfo = 0;
            DeadAsteroids = null;
            RespawnTimers = null;
            PauseGame = false;
            MidgroundMap = null;
        }

        // Client-side command to server, like "open the red zone already"
        public ObjectControlCommand(eCommand command)
        {
            // Command-only form with SpaceObjectId -2 and KillersId 0; command is stored as given,
            // with none of the range check CreateFromSerial applies.
            ThrusterState = ThrusterStateEnum.OFF;
            ReverseInput = false;
            RotateRightInput = false;
            RotateLeftInput = false;
            FireInput = false;
            BoostInput = false;
            SpaceObjectId = -2;
            Command = command;
            X = 0;
            Y = 0;
            Rotation = 0;
            ControlShipAI = false;
            KillersId = 0;
            AllPositions = null;
            CurrentPostion = null;
            SequenceNumber = 0;
            RedZoneInfo = null;
            RandomSeed = 0;
            AsteroidsChanges = null;
            Damage = 0;
            PlayerStats = null;
            AllCrystalStatus = null;
            BuffsStatusInSpace = null;
            ActiveShips = null;
            DoomModeInfo = 0;
            RespawnTimers = null;
            DeadAsteroids = null;
            PauseGame = false;
            MidgroundMap = null;
        }

        /// <summary>
        /// Reached only when killersId is passed explicitly, since any two-argument call resolves
        /// to the overload above; so the -1 default is not applied by such a call.
        /// </summary>
        public ObjectControlCommand(int spaceObjectId, eCommand command, int killersId = -1)
        {
            ThrusterState = ThrusterStateEnum.OFF;
            ReverseInput = false;
            RotateRightInput = false;
            RotateLeftInput = false;
            FireInput = false;
            BoostInput = false;
            SpaceObjectId = spaceObjectId;
            Command = command;
            X = 0;
            Y = 0;
            Rotation = 0;
            ControlShipAI = false;
            KillersId = killersId;
            AllPositions = null;
            CurrentPostion = null;
            SequenceNumber = 0;
            RedZoneInfo = null;
            RandomSeed = 0;
            AsteroidsChanges = null;
            Damage = 0;
            PlayerStats = null;
            AllCrystalStatus = null;
            BuffsStatusInSpace = null;
            ActiveShips = null;
            DoomModeInfo = 0;
            RespawnTimers = null;
            DeadAsteroids = null;
            PauseGame = false;
            MidgroundMap = null;
        }

        /// <summary>
        /// Shallow copy through the copy constructor: collections and nested snapshot objects are
        /// shared with the original, and SequenceNumber restarts at 0.
        /// </summary>
        public ObjectControlCommand Clone()
        {
            return new ObjectControlCommand(this);
        }

        /// <summary>
        /// Copies every member by plain assignment, so reference members point at the same objects
        /// as occ; SequenceNumber is the one member that is reset instead.
        /// </summary>
        public ObjectControlCommand(ObjectControlCommand occ)
        {
            ThrusterState = occ.ThrusterState;
            ReverseInput = occ.ReverseInput;
            RotateRightInput = occ.RotateRightInput;
            RotateLeftInput = occ.RotateLeftInput;
            FireInput = occ.FireInput;            
            BoostInput = occ.BoostInput;
            SpaceObjectId = occ.SpaceObjectId;
            Command = occ.Command;
            X = occ.X;
            Y = occ.Y;
            Rotation = occ.Rotation;
            ControlShipAI = occ.ControlShipAI;
            KillersId = occ.KillersId;
            AllPositions = occ.AllPositions;
            CurrentPostion = occ.CurrentPostion;
            RedZoneInfo = occ.RedZoneInfo;
            RandomSeed = occ.RandomSeed;
            AsteroidsChanges = occ.AsteroidsChanges;
            Damage = occ.Damage;
            PlayerStats = occ.PlayerStats;
            AllCrystalStatus = occ.AllCrystalStatus;
            BuffsStatusInSpace = occ.BuffsStatusInSpace;
            // Reset rather than copied, so a clone needs SetSequenceNumber before it carries a
            // sequence again.
            SequenceNumber = 0;
            ActiveShips = occ.ActiveShips;
            RespawnTimers = occ.RespawnTimers;
            DeadAsteroids = occ.DeadAsteroids;
            DoomModeInfo = occ.DoomModeInfo;
            ShipsAlive = occ.ShipsAlive;
            PauseGame = occ.PauseGame;
            MidgroundMap = occ.MidgroundMap;
            Bounties = occ.Bounties;
        }

    };
}
