/*
 * Wraps a WebRTC basic network for the game's live traffic. A client calls ConnectToServer and a
 * host calls StartServer; each one resets state, builds a fresh network in Setup from the
 * signaling URL and ICE servers, then connects to or opens a room. Update must run every frame: it
 * pumps the network, reacts to connection events, and keeps only the newest unreliable packet per
 * connection. That packet's "seq:" prefix is checked against LastSeqRx before the payload goes to
 * NetworkClient. SendData puts a global sequence prefix on outgoing data. On failure the code
 * returns to the menu, rejoins, or marks WebRTC shut down, depending on
 * GameParameters.bSubsystemFallbackOnWebRtcFailure.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Byn.Awrtc;
using Byn.Awrtc.Unity;
using UnityEngine;

namespace Assets.Scripts {
    /// <summary>
    /// Plain class, not a component, so the owner must call Update every frame. Nothing here works
    /// until one of ConnectToServer or StartServer has run Reset and Setup.
    /// </summary>
    public class WebRTCclass {
        // true = wss://
        // false = ws://
        public const bool uForceSecureSignaling = true;
        public string uSignalingUrl = "ws://signal-server.example/";
        public string uSecureSignalingUrl = "wss://signal-server.example/";
        /// <summary>
        /// These instance fields copy the static readonly TURN settings declared below. Static
        /// fields are initialized before any instance exists, so the copies are already set.
        /// </summary>
        public string uIceServerUser = TurnUser;
        public string uIceServerPassword = TurnPass;
        public string uIceServer = TurnUrl;
        public string uIceServer2 = "stun:stun.l.google.com:19302";

        /// <summary>
        /// The literal is non-empty, so this always evaluates to the first name. StartServer
        /// appends RoomNumber to it to form the room name.
        /// </summary>
        private static readonly string uRoomName = string.IsNullOrEmpty( "GoLoco") ? "FinalPilot" : "GoLoco";
        /// <summary>
        /// Static, so the counter is shared by every instance and keeps running across restarts of
        /// the server.
        /// </summary>
        private static int RoomNumber = 0;
        public static readonly string StunUrl = "stun:stun.relay.metered.ca:80";
        public static readonly string TurnUrl = "turn:standard.relay.metered.ca:443";
        public static readonly string TurnUser = "TURN_USER_PLACEHOLDER";
        public static readonly string TurnPass = "TURN_PASSWORD_PLACEHOLDER";
        public string ServerRoom = string.Empty;
        /// <summary>
        /// Null until Setup creates it, and set back to null by Cleanup. Most methods check it
        /// before use.
        /// </summary>
        IBasicNetwork mNetwork;
        /// <summary>
        /// Connection ids added on NewConnection and removed on disconnect. Reset replaces the list
        /// after disconnecting each entry.
        /// </summary>
        List<ConnectionId> mConnections;
        public bool IsShutdown { get; private set; }
        public bool Operational = false;
        bool InitFinished = false;
        public static int LagCount = 0;
        /// <summary>
        /// Static flag another part of the game can raise. HandleNetwork turns the next dequeued
        /// event into a Disconnected event and clears the flag.
        /// </summary>
        public static bool RequestDisconnect = false;
        float TimeToSendID = 0;
        bool ConnectionInProgess = false;
        /// <summary>
        /// One entry per client slot, sized to NetworkServer.MaxClients. It stays null until the
        /// first Reset, so the per-player accessors below need a prior ConnectToServer or
        /// StartServer.
        /// </summary>
        ControlInfoItem[] controlInfoItems;
        public int LastSeqRx = 0;

        /// <summary>
        /// Declared but never assigned in this class.
        /// </summary>
        Dictionary<Int16, int> ClientSeqNumbers;
        public WebRTCclass() {
            LogHandler.Log("WebRTCclass Awake");
            Operational = false;
            IsShutdown = false;
            // Sets the library's requested log level to Info before logging is redirected to
            // MyLogger.
            UnityCallFactory.Instance.RequestLogLevel(UnityCallFactory.LogLevel.Info);
            SLog.SetLogger(MyLogger);
            //don't mess with useWebRTC here. because the Init is async.
            if (!GameParameters.NetworkUseWebRTC) {
                LogHandler.LogWarning("WebRTC not active in GameParameters");
                // Throws so the object is never built when WebRTC is disabled. The caller gets no
                // instance with a half-built network.
                throw new Exception("WebRTC not active in GameParameters");
            }
            mConnections = new List<ConnectionId>();
            LastSeqRx = 0;
            TimeToSendID = 0;
            // Starts the async library init. The constructor returns before InitFinished is set,
            // and no network exists yet.
            IntializeWebRtc();
        }

        private void IntializeWebRtc() {
            // The success callback only flags InitFinished. The failure callback stores the error
            // for the menu and leaves the game.
            UnityCallFactory.EnsureInit(() => {
                LogHandler.Log("WebRTCclass init finished" );
                InitFinished = true;
            }, (string error) => {
                LogHandler.LogError("WebRTCclass init failed " + error);
                PersistentData.ErrorMessageForMenu = "WebRTCclass init failed " + error;
                UIHandler.ReturnToMenu();
            });
        }

        /// <summary>
        /// Installed through SLog.SetLogger in the constructor. The empty body drops whatever is
        /// routed to it.
        /// </summary>
        private void MyLogger(object arg1, string[] arg2) {

        }

        public void Update() {
            try {
                // HandleNetwork runs first so events are processed before SendAllIds. Any
                // exception from either call is logged, not rethrown, so one bad frame does not
                // stop later updates.
                HandleNetwork();
                SendAllIds();
            } catch( Exception e) {
                LogHandler.LogError(string.Format("Error in WebRTC HandleNetwork {0}", e));
            }
        }

        void Cleanup() {
            LogHandler.Log("WebRTC Cleanup. Removing network");
            // Disposing and then nulling makes later null checks skip network work until Setup
            // builds a new one.
            mNetwork?.Dispose();
            mNetwork = null;
        }

        private void OnDestroy() {
            LogHandler.Log("WebRTC OnDestroy");
            if (mNetwork != null) {
                Cleanup();
            }
        }

        void Reset() {
            LogHandler.Log("WebRTC Reset()");
            if (mConnections != null) {
                foreach (ConnectionId c in mConnections) {
                    LogHandler.Log(string.Format("WebRTC closing {0}", c));
                    // Each connection is disconnected while mNetwork still exists. Cleanup, which
                    // disposes it, runs last.
                    mNetwork.Disconnect(c);
                }
            }
            ServerRoom = string.Empty;
            Operational = false;
            ConnectionInProgess = false;
            mConnections = new List<ConnectionId>();
            // Fresh control entries start every player at sequence 1 with throttle 0. Throttles
            // and sequence counters from the previous session are lost.
            controlInfoItems = new ControlInfoItem[NetworkServer.MaxClients];
            for( int c = 0; c < controlInfoItems.Length;  c++) {
                controlInfoItems[c] = new ControlInfoItem();
            }
            LastSeqRx = 0;
            Cleanup();
        }
        /// <summary>
        /// MULTI CLIENT
        /// Connect to a server that was started by someone else
        /// Clients CANNOT host servers
        /// </summary>
        public void ConnectToServer(string room) {
            // Reset disposes any existing network, so Setup must come after it. Connect must come
            // after Setup because it uses the new mNetwork.
            Reset();
            LogHandler.Log("WebRtc Connecting to " + room + ".");
            ConnectionInProgess = true;
            Setup();
            mNetwork.Connect(room);
        }

        /// <summary>
        /// SERVER ONLY CAN CALL THIS
        /// Start a new server for others to join 
        /// </summary>
        public void StartServer() {
            LogHandler.Log("StartServer()");
            Reset();
            ServerRoom = string.Empty;
            ConnectionInProgess = true;
            Setup();
            // Each call moves to the next room number. A ServerInitFailed or ServerClosed event
            // calls back in here, so retries try a new room.
            RoomNumber++;
            if (RoomNumber > 1000) {
                LogHandler.LogError(string.Format("RoomNumber for WebRTC too high {0}", RoomNumber));
                // Wraps the number: on the call that raises it to 1001 it becomes 0, and the room
                // name ends in "0".
                RoomNumber = 0;
            }
            string room = uRoomName + RoomNumber;
            mNetwork.StartServer(room);
            LogHandler.Log("WebRtc StartServer " + room);
        }

        void Setup() {
            LogHandler.Log("Webrtc Setup");
            string signalingServer = uSignalingUrl;
            // With uForceSecureSignaling true this branch is always taken, so the plain URL is
            // never used.
            if (Application.platform == RuntimePlatform.WebGLPlayer || uForceSecureSignaling == true) {
                signalingServer = uSecureSignalingUrl;
            }

            LogHandler.Log("WebRTC using signaling " + signalingServer);
            // ICE servers are added in order: credentialed TURN, the second STUN entry, then
            // StunUrl. Empty entries are skipped.
            List<IceServer> iceServers = new List<IceServer>();
            if (!string.IsNullOrEmpty(uIceServer)) {
                iceServers.Add(new IceServer(uIceServer, uIceServerUser, uIceServerPassword));
            }
            if (!string.IsNullOrEmpty(uIceServer2)) {
                iceServers.Add(new IceServer(uIceServer2, "", ""));
            }
            if (!string.IsNullOrEmpty(WebRTCclass.StunUrl)) {
                iceServers.Add(new IceServer(WebRTCclass.StunUrl, "", ""));
            }
            if (string.IsNullOrEmpty(signalingServer)) {
                //Since WebRTC spec requires encryption we also expect a secure signaling server
                //You can of course test this using an local unsecure signaling servers but this 
                //is not possible with the official Api/Webapps because some browsers disallow unsecure 
                //WebRTC or mixing of secure / unsecure items
                throw new InvalidOperationException("set signaling url is null or empty");
            }
            // If creation returns null the error path below sends the game to the menu. The caller
            // still goes on to use mNetwork.
            mNetwork = UnityCallFactory.Instance.CreateBasicNetwork(signalingServer, iceServers.ToArray());
            if (mNetwork != null) {
                LogHandler.LogWarning( "WebRTCNetwork created");
                IsShutdown = false;
                return;
            }
            LogHandler.LogError("Failed to access webrtc ");
            PersistentData.ErrorMessageForMenu = "Failed to access webrtc";
            UIHandler.ReturnToMenu();
            
        }

        void HandleNetwork() {
            if (mNetwork != null) {
                mNetwork.Update();
                // Counts every unreliable message dequeued this frame across all connections,
                // including those later discarded.
                int reads = 0;
                // Only the last unreliable packet from each connection id is kept this frame.
                // Earlier ones are released and counted in reads.
                Dictionary<Int16, NetworkEvent> syncs = new Dictionary<Int16, NetworkEvent>();
                NetworkEvent networkEvent;
                // mNetwork is rechecked on each pass because StartServer, Reset or
                // ShutDownWebRtcForClient inside the switch can dispose or replace it mid-loop.
                while (mNetwork != null && mNetwork.Dequeue(out networkEvent)) {
                    if (WebRTCclass.RequestDisconnect) {
                        WebRTCclass.RequestDisconnect = false;
                        //fake a disconnect event
                        networkEvent = new NetworkEvent(NetEventType.Disconnected, networkEvent.ConnectionId);
                        LogHandler.LogWarning(string.Format("WebRtc RequestDisconnect evt: {0}",  networkEvent));
                    }
                    switch (networkEvent.Type) {
                        case NetEventType.ServerInitialized:
                            LogHandler.LogError("WebRTC Client received server Init msg");
                            break;
                        case NetEventType.ServerInitFailed:
                            LogHandler.LogWarning("WebRTC Server start failed. Trying another room. " + networkEvent.Info);
                            //startup a new server with a different room number
                            StartServer();
                            break;
                        case NetEventType.ServerClosed:
                            LogHandler.LogWarning("WebRTC Server closed. No incoming connections possible until restart. Will attempt to reopen. evt.info: " + networkEvent.Info);
                            Operational = false;
                            //startup a new server with a different room number
                            StartServer();
                            break;
                        case NetEventType.NewConnection:
                            //WE connected to the server or the server got a new client connection
                            mConnections.Add(networkEvent.ConnectionId);
                            LogHandler.LogWarning(string.Format("WebRTC New local connection! ID: {0} count {1}", networkEvent.ConnectionId, mConnections.Count));
                            ConnectionInProgess = false;
                            Operational = true;
                            // Sets the last-message time three seconds ahead, so NetworkClient
                            // does not treat the fresh link as silent right away.
                            NetworkClient.TimeLastWebRTCMsg = Time.fixedUnscaledTime + 3f; //hold off for 3 seconds to let this code start
                            break;
                        case NetEventType.ConnectionFailed:
                            LogHandler.LogWarning("************* WebRTC connection failed. " + networkEvent.Info);
                            if (!GameParameters.bSubsystemFallbackOnWebRtcFailure) {
                                //no message should be set yet, if it is then something happened that was worse (server down)
                                if (string.IsNullOrEmpty( PersistentData.ErrorMessageForMenu)) {
                                    PersistentData.ErrorMessageForMenu = "WebRTC connection failed. " + networkEvent.Info;
                                }
                                // Reset sets mNetwork to null, which ends the dequeue loop on the
                                // next check.
                                Reset();
                                UIHandler.ReturnToMenu();
                            } else {
                                ShutDownWebRtcForClient();
                            }
                            break;
                        case NetEventType.Disconnected:
                            DisconnectConnection(networkEvent.ConnectionId);
                            break;
                        case NetEventType.ReliableMessageReceived:
                            LogHandler.LogError("We received a ReliableMessageReceived! Why? ");
                            // Reliable messages are handled right away with zero tossed packets,
                            // unlike unreliable ones.
                            HandleIncommingMessage(ref networkEvent, 0);
                            break;
                        case NetEventType.UnreliableMessageReceived:
                            Int16 key = networkEvent.ConnectionId.id;
                            if (syncs.ContainsKey(key)) {
                                // An earlier packet from the same connection has its buffer
                                // disposed before being replaced. Only the newest per connection
                                // reaches HandleIncommingMessage.
                                syncs[key].MessageData?.Dispose();
                                syncs[key] = networkEvent;
                            } else {
                                syncs.Add(key, networkEvent);
                            }
                            reads++;
                            break;
                        default:
                            LogHandler.LogError(string.Format("Unknown WEbRTC msg: {0} / {1}", networkEvent.Type, networkEvent));
                            break;
                    }
                } //end of while decode loop
                foreach (KeyValuePair<Int16, NetworkEvent> item in syncs) {
                    // reads is frame-wide, so with several connections the toss count includes
                    // packets from other connections.
                    if (reads > 1 && !GameController.PauseGame) {
                        LogHandler.Log(string.Format("Tossing {0} extra sync packets", reads - 1));
                    }
                    // Adds reads minus one for each kept packet. Example: three packets from one
                    // connection give reads 3, two disposed, and LagCount goes up by 2.
                    WebRTCclass.LagCount = WebRTCclass.LagCount + reads - 1;
                    NetworkEvent evt = item.Value;
                    // The tossed count lets HandleIncommingMessage leave discarded packets out of
                    // its missed-packet report.
                    HandleIncommingMessage(ref evt, reads - 1);
                }
                if (mNetwork != null) {
                    // Flushes outgoing data after the frame's events, unless a handler left the
                    // network null.
                    mNetwork.Flush();
                }
            } //end of if network!=null
        }

        public void Disconnect(int connectionId) {
            // Casts to Int16, so the id must fit that range to match a stored ConnectionId.
            ConnectionId conId = new ConnectionId((Int16)connectionId);
            DisconnectConnection(conId);
        }

        private void DisconnectConnection(ConnectionId ConnectionId) {
            // Unknown ids are ignored. This makes duplicate disconnects and the faked
            // RequestDisconnect event harmless when the id was never added.
            if (mConnections.Contains(ConnectionId)) {
                mConnections.Remove(ConnectionId);
                if (string.IsNullOrEmpty(PersistentData.ErrorMessageForMenu)) {
                    // The text depends on whether the local player is admin. It is set only if no
                    // earlier error is waiting.
                    PersistentData.ErrorMessageForMenu = PersistentData.IsPlayerAdmin ? "WebRTC disconnected from Server" : "Server Disconnected";
                }
                LogHandler.LogWarning("WebRTC system disconnected from Server");
                if (!GameParameters.bSubsystemFallbackOnWebRtcFailure) { 
                    UIHandler.instance.JoinGameFromGame();
                } else {
                    ShutDownWebRtcForClient();
                }
            }
        }

        public void ShutDownWebRtcForClient() {
            LogHandler.LogWarning("WebRTC system shutting down reverting to websockets" );
            // Reset drops all connections and the network. IsShutdown then tells other code WebRTC
            // is off, and MyIdWebRtc -1 clears this client's WebRTC id.
            Reset();
            IsShutdown = true;
            NetworkClient.MyIdWebRtc = -1;
        }

        public void ClearPlayersControlInfo(int playerIdx) {
            LogHandler.Log(string.Format("Clearing WebRTC control info for player {0}", playerIdx));
            // Replacing the entry restarts that player's outgoing sequence at 1 and its throttle
            // at 0. playerIdx must be a valid slot in controlInfoItems.
            controlInfoItems[playerIdx] = new ControlInfoItem();
        }

        public void ClearPlayersLastRxSeq() {
            LastSeqRx = 0;
        }

        private void HandleIncommingMessage(ref NetworkEvent evt, int packetsTossed) {
            MessageDataBuffer data = evt.MessageData;
            if (data == null) {
                LogHandler.LogError("WebRTC bad Receive Buffer on HandleIncommingMessage");
                return;
            }
            // Packets are "<number>:<payload>". The search stays within ContentLength because the
            // buffer can be longer than the message.
            int idx = Array.IndexOf(data.Buffer, (byte)':', 0, data.ContentLength);
            // The colon must sit at index 1 through 9, so the number is 1 to 9 characters. A
            // packet starting with ':' is rejected.
            if (idx > 0 && idx < 10) { //lets keep up to 1,000,000,000
                string pid = Encoding.UTF8.GetString(data.Buffer, 0, idx);
                if (Int32.TryParse(pid, out int seqNum)) {
                    bool sync = false;
                    if (seqNum > 0) { //Negative sequece numbers are sent to the server so the server will sync to it
                        // Resync happens when the number is below 7 (a restarted sender) or jumps
                        // by more than MaxPacketSeqDifference either way. Example: LastSeqRx 500
                        // and seqNum 3 gives sync, so 3 is accepted and becomes the new LastSeqRx.
                        if (seqNum < 7 || Math.Abs(seqNum - LastSeqRx) > GameParameters.MaxPacketSeqDifference) { //during a copy from one device to another they will both have the same number indefinately with the server. This way they will sync independant of the server
                            LogHandler.LogWarning(string.Format("Packet seq gap too large resyncing. seqNum: {0} LastSeqRx: {1} ", seqNum, LastSeqRx));
                            sync = true;
                        }
                    }
                    // Accepted when the number is 0, newer than LastSeqRx, or a resync. A negative
                    // number gets no resync, so it passes only if it exceeds LastSeqRx.
                    if (seqNum == 0 || seqNum > LastSeqRx || sync) {
                        // Example: LastSeqRx 10, seqNum 15, packetsTossed 2 gives 15-10-2 = 3 > 1,
                        // so it warns that 2 packets were missed (15-10-1-2).
                        if (seqNum - LastSeqRx - packetsTossed  > 1) {
                            LogHandler.LogWarning(string.Format("Missed {0} WebRTC packets from server seqNum {1} LastSeqRx {2} ",((seqNum - LastSeqRx - 1 - packetsTossed)), seqNum, LastSeqRx));
                        }
                        if (seqNum != 0) {
                            // Sequence 0 is delivered but leaves LastSeqRx unchanged, so it never
                            // moves the ordering window.
                            LastSeqRx = seqNum;
                        }
                        if (NetworkClient.networkClient != null) {
                            // Passes only the bytes after the colon. The offset is idx + 1, and
                            // the length is ContentLength minus that offset.
                            NetworkClient.networkClient.RxDataMsg(data.Buffer, idx + 1, data.ContentLength - (idx + 1), false, false);
                        } else {
                            LogHandler.LogWarning(string.Format("Skipping RxDataMsg prcoessing Netclient now null" ));
                        }
                    } else {
                        LogHandler.LogWarning(string.Format("Throwing away msg too old seqNum: {0} LastSeqRx: {1}", seqNum, LastSeqRx));
                        // Stale packets add how far behind they were to LagCount. Example:
                        // LastSeqRx 20 and seqNum 17 adds 3.
                        LagCount += LastSeqRx - seqNum;
                    }
                } else {
                    LogHandler.LogError("Bad seq number on WebRtc packet " + pid + " ");
                }
            } else {
                LogHandler.LogError("Bad Incoming WebRTC packet, missing ID ");
            }
            // The buffer is disposed on every path past the null check, including rejected
            // packets.
            data.Dispose();
        }



        int GetPlayerFromConnectionId(ConnectionId id) {
            int idx = -1;
            if (NetworkServer.networkServer != null && NetworkServer.networkServer.ClientInfo != null && NetworkServer.networkServer.ClientInfo.ClientsIDWebRtc != null) {
                // Returns the slot whose stored WebRTC id matches. The result is -1 when there is
                // no match or the server's client info is not available.
                idx = Array.IndexOf(NetworkServer.networkServer.ClientInfo.ClientsIDWebRtc, (int)id.id );
            } else {
                LogHandler.LogWarning(string.Format("WebRTC GetPlayerFromConnectionId called but unable to comply for {0} ", id.id));
            }
            return idx;
        }

        //---throttle
        public int GetThrottleValue(int playerId) {
            // All per-player accessors index controlInfoItems directly. playerId must be within
            // MaxClients, and a Reset must already have run.
            return controlInfoItems[playerId].Throttle;
        }

        public void SetThrottleValue(int playerId, int throttle) {
            controlInfoItems[playerId].Throttle = throttle;
        }

        public int GetLastSeqNumberSentToPlayer(int playerId) {
            // NextSeqNumber holds the next number to send. Right after Reset this returns 0,
            // meaning nothing has been sent.
            return controlInfoItems[playerId].NextSeqNumber - 1;
        }

        public bool SendData(byte[] msgData, int playerIdx = -1) {
            bool ret = true;
            try {
                if (mNetwork == null || mConnections.Count == 0) {
                    ret = false;
                } else {
                    mNetwork.Flush(); //flush before send forces consistency in update timinig. This is the fastest way to clean up incoming data
                    ret = false; //assume send failed
                    // The global counter goes up before the send attempt, so a failed send still
                    // uses up a number.
                    PersistentData.LastTxSeq++;
                    string PacketId = string.Format("{0}:", PersistentData.LastTxSeq);
                    // Passing -1 makes AddSeqNumber keep the given "N:" prefix instead of a
                    // per-player counter.
                    byte[] NewMsgData = AddSeqNumber(msgData, -1, PacketId);
                    // The loop breaks after its first pass, so data goes only to the first
                    // connection in mConnections.
                    foreach (ConnectionId id in mConnections) {
                        ret = mNetwork.SendData(id, NewMsgData, 0, NewMsgData.Length, false);
                        break;
                    }
                    // A failed send leads either to shutting WebRTC down or to rejoining the game,
                    // depending on the fallback setting.
                    if (!ret) {
                        if (GameParameters.bSubsystemFallbackOnWebRtcFailure) {
                            ShutDownWebRtcForClient();
                        } else {
                            LogHandler.LogWarning("WebRTC send failed. Rejoin game");
                            UIHandler.instance.JoinGameFromGame();
                        }
                    }
                    return ret;
                }
            } catch (Exception e) {
                // playerIdx is used only in this log text. It does not choose the target
                // connection.
                LogHandler.LogError("*********************** WebRTC Exception for " + playerIdx + " in SendData " + e);
                return false;
            }
            // Reached only when there is no network or no connection. The flush still runs if a
            // network exists without connections.
            if (mNetwork != null) {
                mNetwork.Flush(); //flush before send forces consistency in update timinig. This is the fastest way to clean up incoming data
            }
            return ret;
        }

        void SendAllIds() {
            //only clients call this, started in Update()
        }

        public byte[] AddSeqNumber(byte[] msgData, int playerId, string PacketId = "0:") {
            // A negative playerId keeps the caller's PacketId. Otherwise the player's counter is
            // used and then incremented. Example: NextSeqNumber 1 gives the prefix "1:" and leaves
            // the counter at 2.
            if (playerId >= 0) { //skip for server (playerId<0)
                PacketId = string.Format("{0}:", controlInfoItems[playerId].NextSeqNumber++);
            }
            byte[] PacketIdBytes = Encoding.UTF8.GetBytes(PacketId);
            // Builds a new array of prefix then payload, leaving msgData unchanged.
            byte[] NewMsgData = new byte[PacketIdBytes.Length + msgData.Length];
            PacketIdBytes.CopyTo(NewMsgData, 0);
            msgData.CopyTo(NewMsgData, PacketIdBytes.Length);
            return NewMsgData;

        }
        /// <summary>
        /// Per-player send state, reset whenever Reset or ClearPlayersControlInfo creates a new
        /// entry.
        /// </summary>
        class ControlInfoItem {
            public int NextSeqNumber;
            public float TimeDroppedLastPacket;
            public int Throttle;

            public ControlInfoItem() {
                // Starting at 1 makes the first packet to a player "1:". That value is below 7, so
                // the receiver's resync rule accepts it.
                NextSeqNumber = 1;
                Throttle = 0;
                TimeDroppedLastPacket = 0;
            }

        }
    }
}
