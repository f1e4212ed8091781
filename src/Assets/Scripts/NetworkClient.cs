/*
 * Runs the client side of a game connection: a Unity websocket link carries every reliable
 * message, and an optional WebRTC object carries some input messages and is watched, shut down and
 * restarted from Update. The constructor opens the transport host and starts connecting. Update
 * then drains transport events each frame, answers the connect event with a CONNECT message,
 * strips the sequence header from data packets and passes the rest to RxDataMsg, which
 * decompresses it and hands the text to HandleMessage to dispatch on its first character. Outgoing
 * text is compressed and sent by Send, or by SendMsgToServer, which may route it through WebRTC.
 * Most failure paths end in HandleDisconnect, which acts once per instance and either returns to
 * the menu or asks the UI to rejoin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.Net.WebSockets;
using PlayFab.ClientModels;

namespace Assets.Scripts
{
    public class NetworkClient
    {
        /// <summary>
        /// Static, so every instance and the static members share it; the constructor sets it, and
        /// it supplies the connection status, the LastMsgReceived timestamp and the object table
        /// that incoming commands act on.
        /// </summary>
        private static GameController gameController;
        /// <summary>
        /// Stays -1 until an 'I' message assigns an id; SendMsgToServer uses WebRTC only when it is
        /// 0 or more, and the constructor and each WebRTC restart put it back to -1.
        /// </summary>
        public static int MyIdWebRtc = -1;
        /// <summary>
        /// Points at the newest instance and is cleared at the start of HandleDisconnect; Update
        /// checks it before passing a data packet on, so packets still queued after a disconnect in
        /// the same pass are logged and skipped.
        /// </summary>
        public static NetworkClient networkClient = null;
        private WebRTCclass WebRTC;
        /// <summary>
        /// Counts sends that qualified for WebRTC; SendMsgToServer diverts every
        /// bNetworkCountUseReliable-th one to the websocket path instead.
        /// </summary>
        private uint PacketsMeantForWebRTC = 0;
        private int hostId;
        private int connectionId;
        /// <summary>
        /// Channel ids come from AddChannel in the constructor; this one is ReliableSequenced and
        /// carries everything Send transmits.
        /// </summary>
        private readonly int ReliableChannelId ;
        /// <summary>
        /// Plain reliable channel, used only once at the connect event to carry the end-game
        /// request.
        /// </summary>
        private readonly int ReliableChannelIdRequestStopGame;
        /// <summary>
        /// Written by NetworkTransport.Receive on each event and read only for logging.
        /// </summary>
        private int rxChannelId;
        /// <summary>
        /// Reused for every Receive; only the first receivedSize bytes of the current event are
        /// meaningful, so data must be consumed before the next Receive overwrites it.
        /// </summary>
        private byte[] RxBuffer;
        /// <summary>
        /// Static running maximums of compressed and decompressed packet sizes, kept only to decide
        /// when RxDataMsg logs a new largest packet.
        /// </summary>
        private static int MaxDataRx = 0;
        private static int MaxPacketUncompressed = 0;
        /// <summary>
        /// Unscaled time of the last packet that reached RxDataMsg with ReliableMsg false; Update
        /// shuts WebRTC down when this falls too far behind.
        /// </summary>
        public static float TimeLastWebRTCMsg = 0;

        /// <summary>
        /// Starts at -1 and is replaced only when a ping reply carries a parseable, different
        /// fourth field.
        /// </summary>
        public static int Throttle = -1;


        /// <summary>
        /// Set only by HandleDisconnect and cleared only by the constructor, so each instance tears
        /// down at most once and later disconnect requests are ignored.
        /// </summary>
        private bool DisconnectInProgress;

        /// <summary>
        /// Holds the newest 'Y' message kept back during one Update pass; Update clears it at the
        /// start of the pass and handles whatever remains after the receive loop.
        /// </summary>
        private string lastSyncMsgUcompressed = null;
        /// <summary>
        /// Number of held 'Y' messages replaced by a newer one during the current pass, reported
        /// once after the loop.
        /// </summary>
        private int ReliableSyncMsgsDropped = 0;

        /// <summary>
        /// True whenever a WebRTC object exists and is not shut down; it does not check Operational
        /// or MyIdWebRtc, both of which SendMsgToServer also requires before sending over WebRTC.
        /// </summary>
        public bool IsWebRtcActive
        {
            get { return (WebRTC != null && !WebRTC.IsShutdown); }
        }


        public NetworkClient(GameController controller)
        {
            LogHandler.Log("Network Client Awake");
            // Cleared so the first error recorded after construction wins: the error and
            // disconnect branches in Update write their text only when this is still empty.
            PersistentData.ErrorMessageForMenu = string.Empty;
            gameController = controller;
            networkClient = this;
            try
            {
                // Creation failure is logged and leaves WebRTC null; the websocket path works
                // without it, and Update's sequence check then lets every reliable packet through.
                WebRTC = new WebRTCclass();
            }
            catch (Exception e)
            {
                LogHandler.LogError("Network Client Unable to Start WebRTC " + e);
                WebRTC = null;
            }
            MyIdWebRtc = -1;
            PacketsMeantForWebRTC = 0;
            DisconnectInProgress = false;

            // Sized to the same MaxPacketSize that Update passes to Receive, so a received packet
            // always fits.
            RxBuffer = new byte[GameParameters.MaxPacketSize];

            try
            {
                // Only one host is allowed; HandleCleanup removes it and resets hostId to -1.
                NetworkTransport.Init(new GlobalConfig { MaxTimerTimeout = 20, MaxHosts = 1 });


                ConnectionConfig defaultConfig = new ConnectionConfig();

                // Logs the library defaults so they can be compared with the overrides set just
                // below.
                LogHandler.LogWarning(String.Format("Coonection defaults NetworkDropThreshold: {0}  DisconnectTimeout: {1} ",
                    defaultConfig.NetworkDropThreshold, defaultConfig.DisconnectTimeout) +
                        String.Format("MaxCombinedReliableMessageCount: {0} MaxSentMessageQueueSize: {1} ",
                            defaultConfig.MaxCombinedReliableMessageCount, defaultConfig.MaxSentMessageQueueSize) +
                            String.Format("MaxCombinedReliableMessageSize: {0} WebSocketReceiveBufferMaxSize: {1}",
                            defaultConfig.MaxCombinedReliableMessageSize, defaultConfig.WebSocketReceiveBufferMaxSize));
                // these features set connection to use UDP and send messages asap
                ConnectionConfig ConfigNetworkClient = new ConnectionConfig()
                {
                    NetworkDropThreshold = 50,
                    OverflowDropThreshold = 5,
                    DisconnectTimeout = 2000,
                    SendDelay = 0, // this one matters on the client
                };
                ConfigNetworkClient.WebSocketReceiveBufferMaxSize = ConfigNetworkClient.WebSocketReceiveBufferMaxSize;
                ConfigNetworkClient.WebSocketReceiveBufferMaxSize = 20000;
                ConfigNetworkClient.MaxSentMessageQueueSize = ConfigNetworkClient.MaxSentMessageQueueSize;
                ConfigNetworkClient.MaxCombinedReliableMessageSize = ConfigNetworkClient.MaxCombinedReliableMessageSize;

                // The server port and IP are read from GameController statics rather than passed
                // in.
                int serverPort = GameController.ServerPort;

                // AddChannel returns ids in the order channels are added, so the sequenced channel
                // is added first and the plain reliable one second; the same config must be used
                // for the topology below.
                ReliableChannelId = ConfigNetworkClient.AddChannel(QosType.ReliableSequenced);
                ReliableChannelIdRequestStopGame = ConfigNetworkClient.AddChannel(QosType.Reliable);

                int MaxConnections = 10;

                // The topology allows up to 10 connections on this host, though this class opens
                // only one.
                HostTopology topology = new HostTopology(ConfigNetworkClient, MaxConnections);
                // Refreshed here, again when Connect reports no error, and on every received data
                // message in RxDataMsg.
                gameController.LastMsgReceived = Time.fixedTime;

                LogHandler.Log("Desktop Client Network starting up");
                // The local websocket host takes any free port; the client then connects to the
                // server's port.
                hostId = NetworkTransport.AddWebsocketHost(topology, 0);

                byte error;
                // Connect only starts the handshake; completion arrives later as a ConnectEvent in
                // Update, which is where the CONNECT message is sent, since Send refuses
                // everything else until status.Connected is true.
                connectionId = NetworkTransport.Connect(hostId, GameController.ServerIP, serverPort, 0, out error);

                LogHandler.Log("Not WebGL Connecting to hostId " + hostId + " ServerIP " +
                    GameController.ServerIP + " ServerPort " + GameController.ServerPort + " ReliableChannelId " + ReliableChannelId);

                // A non-zero error is only logged; no disconnect happens here, so the client waits
                // for Update to report a disconnect or error event.
                if (error != 0)
                {
                    LogHandler.LogError("Connect error host: " + hostId + " ServerIP " +
                        GameController.ServerIP + "; error: " + (NetworkError)error);
                }
                else
                {
                    gameController.LastMsgReceived = Time.fixedTime;
                    LogHandler.Log("Network Client websocket connected connectionId " + connectionId);
                }
            }
            catch (Exception e)
            {
                // Any setup failure first calls HandleDisconnect without ReturnToMenu, which asks
                // the UI to rejoin; if the status still says not connected, the menu is then
                // requested at once with a generic message.
                LogHandler.LogError("Failed setting up uNet" + e);
                // bail fourth
                HandleDisconnect();
                if (!gameController.status.Connected)
                {
                    LogHandler.LogError("Connection failed\n");
                    PersistentData.ErrorMessageForMenu = "Network connection failed";
                    UIHandler.ReturnToMenu(0f);
                }
            }
        }


        /// <summary>
        /// Room name from the latest 'W' message, kept so a restarted WebRTC object can reconnect
        /// to the same room.
        /// </summary>
        string WebRtcServerRoom = string.Empty;
        // Update is called once per frame
        public void Update()
        {

            // Each frame this first services WebRTC, then drains every queued websocket event,
            // then handles at most one held sync message; callers must call it regularly for the
            // connection to progress at all.
            if (WebRTC != null)
            {
                if (!WebRTC.IsShutdown)
                {
                    WebRTC.Update();

                    if (WebRTC.Operational)
                    {
                        // Example: with a timeout of 10 seconds and the last unreliable packet at
                        // 100, WebRTC is shut down on the first frame past 110; TimeLastWebRTCMsg
                        // starts at 0, so this only works once Operational becomes true after
                        // traffic has begun.
                        if (Time.fixedUnscaledTime >  TimeLastWebRTCMsg + GameParameters.cTimeBetweenClientDisconnectsDeadWebRTC)
                        {
                            LogHandler.LogWarning(string.Format("Shutting down WebRTC for no traffic since {0} using offset: {1}",
                                TimeLastWebRTCMsg, GameParameters.cTimeBetweenClientDisconnectsDeadWebRTC));
                            WebRTC.ShutDownWebRtcForClient();
                        }
                    }
                }
                else if (GameParameters.cSubsystemRestartWebRtcOnFailure)


                {
                    // A shut-down object is replaced only when the restart setting is on;
                    // otherwise WebRTC stays shut down and all traffic uses the websocket.
                    LogHandler.LogWarning("++++++ Restarting WebRTC!");
                    // try to turn it back on again
                    try
                    {
                        WebRTC = new WebRTCclass();
                        // Reconnects using the room from the last 'W' message; until one arrives
                        // the field is an empty string.
                        WebRTC.ConnectToServer(WebRtcServerRoom);
                    }
                    catch (Exception e)
                    {
                        LogHandler.LogError("Network Client Unable to Start WebRTC " + e);
                        WebRTC = null;
                    }
                    // Keeps SendMsgToServer off WebRTC until the server sends a fresh 'I' id for
                    // the new object.
                    MyIdWebRtc = -1;
                }

            }

            int outHostID = -1;
            int outConID = -1;
            // Sync-message holding is scoped to one pass, so both values are reset before the
            // loop.
            lastSyncMsgUcompressed = null;
            ReliableSyncMsgsDropped = 0;

            NetworkEventType recData ;
            // Loops until Receive reports Nothing, so every event queued since the last frame is
            // handled in this one call.
            do
            {
                recData = NetworkTransport.Receive(out outHostID, out outConID, out rxChannelId, RxBuffer,
                        GameParameters.MaxPacketSize, out int receivedSize, out byte error);

                // An event for another host or connection ends the whole Update call, skipping any
                // remaining events and the held sync message handling after the loop.
                if (outConID != connectionId || outHostID != hostId)
                {
                    return; // ignore
                }

                // For a transport error, admins get the error name and others a generic text,
                // unless a message is already set; HandleDisconnect is called without
                // ReturnToMenu, so the UI tries to rejoin.
                if (error != 0)
                {
                    Debug.LogError(Time.fixedTime + " WebSocket Network error " +  ((NetworkError)error).ToString());
                    if (string.IsNullOrEmpty(PersistentData.ErrorMessageForMenu))
                    {
                        if (PersistentData.IsPlayerAdmin)
                        {
                            PersistentData.ErrorMessageForMenu = "Network Error: WebSocket " +
                            ((NetworkError)error).ToString();
                        }
                        else
                        {
                            PersistentData.ErrorMessageForMenu = "Server Disconnected";
                        }
                    }
                    
                    HandleDisconnect();
                    return;
                }

                switch (recData)
                {
                    case NetworkEventType.ConnectEvent:

                        LogHandler.Log("WebSocket ConnectEvent");

                        byte endGameSendError;
                        // When the menu asked the server to end its game, the connect event is
                        // used only to send the end message on the second channel, after which the
                        // client disconnects and returns to the menu without sending CONNECT.
                        if (PersistentData.ClientRequestsServerToEndGame)
                        {
                            NetworkTransport.Send(hostId, connectionId, ReliableChannelIdRequestStopGame,
                                GameController.EndMessage, GameController.EndMessage.Length, out endGameSendError);
                            PersistentData.ClientRequestsServerToEndGame = false;
                            LogHandler.LogError(string.Format("Contacting Server on channel {0} to stop any games in progess",
                                ReliableChannelIdRequestStopGame));

                            HandleDisconnect(true);
                            return;
                        }

                        // Connect sends CONNECT and its result becomes the connection status;
                        // until this is true, Send rejects every message that does not start with
                        // CONNECT.
                        gameController.status.Connected = Connect();
                        if (!gameController.status.Connected)
                        {
                            LogHandler.LogError("Connection failed");
                            HandleDisconnect(true);
                            return;
                        }
                        else
                        {
                            gameController.LastMsgReceived = Time.fixedTime;
                        }
                        break;

                    case NetworkEventType.DataEvent:
                        // Data packets look like "42:" followed by compressed bytes: the colon
                        // must be at byte 1 to 9, so sequence headers of one to nine characters
                        // are accepted. For "42:..." index is 2, the header is "42", and the
                        // payload starts at byte 3 with length receivedSize minus 3.
                        int index = Array.IndexOf(RxBuffer, (byte)':', 0, receivedSize);
                        if (index > 0 && index < 10)
                        {
                            string header = Encoding.UTF8.GetString(RxBuffer, 0, index);
                            int seqNumber = 0;
                            if (int.TryParse(header, out seqNumber))
                            {
                                // A parsed sequence number of 0 always passes and never updates
                                // LastSeqRx; any other number must be newer than the last one
                                // seen, so older or repeated packets are dropped. Without a
                                // WebRTC object no number is kept and every packet passes.
                                if (seqNumber == 0 || WebRTC == null || seqNumber > WebRTC.LastSeqRx) // watch out for parse failure which returns 0
                                {
                                    // Example: LastSeqRx 40 and seqNumber 43 give delta 2, logged
                                    // as two missed packets; LastSeqRx then becomes 43, and a
                                    // later 43 or lower is dropped.
                                    int delta = WebRTC == null ? 0 : seqNumber - WebRTC.LastSeqRx - 1;// report on one less than the delta
                                    if (delta > 0)
                                    {
                                        LogHandler.LogWarning(string.Format(
                                    "reliable Missed {0} WebRTC packets from server seqNum {1} LastSeqRx {2} ",
                                    seqNumber - WebRTC.LastSeqRx - 1, seqNumber, WebRTC.LastSeqRx));
                                    }
                                    if (seqNumber != 0 && WebRTC != null)
                                    {
                                        // Sequence 0 never moves LastSeqRx, so it cannot make
                                        // later numbered packets look old.
                                        WebRTC.LastSeqRx = seqNumber;
                                    }
                                    if (networkClient != null)
                                    {
                                        // Passes ReliableMsg true and holdSyncMsgs false, so these
                                        // packets do not refresh TimeLastWebRTCMsg and sync
                                        // messages are handled immediately rather than held.
                                        networkClient.RxDataMsg(RxBuffer, index + 1,
                                            receivedSize - (index + 1), true, false);
                                    }
                                    else
                                    {
                                        LogHandler.LogWarning("Skipping reliable  RxDataMsg prcoessing Netclient now null");
                                    }
                                }
                                else
                                {
                                    // Reached only when seqNumber is at or below LastSeqRx; WebRTC
                                    // is non-null here because a null WebRTC passes the check
                                    // above.
                                    LogHandler.LogWarning(string.Format("Throwing away reliable msg too old {0} <= {1}",
                                        seqNumber, WebRTC.LastSeqRx));
                                }
                            }
                            else
                            {
                                LogHandler.LogError("Bad seq number on reliable packet " + header + " ");

                            }

                        }
                        else
                        {
                            // Covers packets with no colon, a colon at byte 0, or a header of ten
                            // or more characters.
                            LogHandler.LogError("Bad Incoming reliable packet, missing ID ");
                        }

                        break;
                    case NetworkEventType.DisconnectEvent:
                        // A disconnect event sets a menu message only if none is recorded yet,
                        // then calls HandleDisconnect without ReturnToMenu so the UI tries to
                        // rejoin.
                        LogHandler.LogWarning("WebSocket DisconnectEvent " +
                            " hostId " + hostId +
                            " rxConnectionId " + outConID +
                            " rxChannelId " + rxChannelId);

                        if (string.IsNullOrEmpty(PersistentData.ErrorMessageForMenu))
                        {
                            PersistentData.ErrorMessageForMenu = PersistentData.IsPlayerAdmin? 
                                "Network Error: WebSocket Disconnect Event ": "Server Disconnected" ;
                        }
                        HandleDisconnect();
                        break;
                    case NetworkEventType.BroadcastEvent:

                        LogHandler.LogWarning("WebSocket Unexpected BroadcastEvent");
                        break;
                    case NetworkEventType.Nothing:
                        break;
                    default:
                        LogHandler.LogWarning("WebSocket Unknown network event " + recData + " hostId " + hostId +
                            " connectionId " + connectionId + " rxChannelId " + rxChannelId);
                        break;


                }
            } while (recData != NetworkEventType.Nothing);

            // Only RxDataMsg calls with holdSyncMsgs true add to this count, so it is zero after a
            // pass in which no caller held sync messages.
            if (ReliableSyncMsgsDropped > 0)
            {
                LogHandler.Log(string.Format("Throwing away this pass {0} excess sync message(s)", ReliableSyncMsgsDropped));
            }

            if (!string.IsNullOrEmpty(lastSyncMsgUcompressed))
            {
                // The held message is handled after the loop, so of several 'Y' messages held in
                // one pass only the newest is applied.
                HandleMessage(lastSyncMsgUcompressed);
                lastSyncMsgUcompressed = null;
                ReliableSyncMsgsDropped = 0;
            }

        }

        /// <summary>
        /// Takes a byte range of a buffer that is compressed message text, decompresses it and
        /// either handles it at once or, for held sync messages, keeps only the newest; any
        /// exception is logged and the packet dropped.
        /// </summary>
        public void RxDataMsg(byte[] RxBuffer, int index, int dataSize, bool ReliableMsg, bool holdSyncMsgs = false)
        {
            // Set before any checks, so even an empty or undecodable packet counts as received
            // traffic.
            gameController.LastMsgReceived = Time.fixedTime;
            try
            {
                if (dataSize < 1)
                {
                    LogHandler.LogError("RxDataMsg Empty Rx msg");
                    return;
                }

                // A null result means the bytes could not be decompressed; that packet is logged
                // and dropped.
                string rxData = Compression.DecompressToString(RxBuffer, index, dataSize);
                if (rxData != null)
                {
                    MaxPacketUncompressed = Math.Max(MaxPacketUncompressed, rxData.Length);
                    if(MaxDataRx < dataSize)
                    {
                        MaxDataRx = dataSize;
                        // Logs only when a packet sets a new compressed maximum above 4000 bytes,
                        // so each size is reported at most once.
                        if(MaxDataRx>4000)
                        {
                            LogHandler.Log(string.Format("RxDataMsg Largest packet compressed rx so far {0}, uncompressed: {1} ReliableMsg: {2}",
                                dataSize, MaxPacketUncompressed, ReliableMsg));
                        }
                    }

                    if (!ReliableMsg)
                    {
                        // Only unreliable packets refresh this time, so websocket traffic alone
                        // cannot keep WebRTC from being shut down in Update.
                        TimeLastWebRTCMsg = Time.fixedUnscaledTime; // any udp packet counts
                    }

                    // check to see if we are stacking up too many sync messages. If so skip all but most recent one
                    if (holdSyncMsgs && rxData.Length > 1 && rxData[0] == 'Y') // sync message
                    {
                        // Example: three 'Y' messages in one pass with holding on: the first is
                        // stored, the second and third replace it and raise the drop count to 2,
                        // and Update handles the third after its loop. Holding needs at least two
                        // characters and a leading 'Y'.
                        if(lastSyncMsgUcompressed != null)
                        {
                            ReliableSyncMsgsDropped += 1;
                        }
                        lastSyncMsgUcompressed = rxData;
                    }
                    else
                    {
                        HandleMessage(rxData);
                    }
                }
                else
                {
                    LogHandler.LogError("Unable to decompress message index: " + index + " len: " + dataSize);
                }
            }
            catch (Exception e)
            {
                LogHandler.LogWarning("RxDataMsg Reception failed ignoring " + e);
            }

        }

        /// <summary>
        /// Compresses the text and sends it on the sequenced websocket channel, returning true when
        /// the transport accepted it; on a transport error or exception it records a menu message
        /// and calls HandleDisconnect itself before returning false.
        /// </summary>
        public bool Send(string msg)
        {
            byte error ;
            // Until the connect handshake succeeds, only CONNECT messages get through; others
            // return false without disconnecting, which SendMsgToServer relies on.
            if (!gameController.status.Connected && !msg.StartsWith("CONNECT"))
            {
                LogHandler.LogWarning("Not connected Trying to send msg: " + msg);
                return false;
            }

            // Messages under two characters are dropped but reported as sent, so callers do not
            // disconnect over them.
            if (msg == null || msg.Length < 2)
            {
                LogHandler.LogError(" Send Attempting to send a bad msg " + msg);
                return true; // ignore null messages
            }
            bool retVal = false;

            try
            {

                byte[] comppressedMsg = Compression.CompressToByte(Encoding.UTF8.GetBytes(msg));

                // A compressed result under four bytes is only logged and is still sent.
                if (comppressedMsg.Length < 4)
                {
                    LogHandler.LogError("Send Compressed too small " + comppressedMsg.Length + " msg len " + msg.Length + " msg " + msg);
                }

                retVal = NetworkTransport.Send(hostId, connectionId, ReliableChannelId, comppressedMsg, comppressedMsg.Length, out error);

                // A non-Ok error turns the result false even when Send itself returned true.
                if (error != (byte)NetworkError.Ok)
                {
                    retVal = false;

                    LogHandler.LogWarning(string.Format("Send error hostId: {0} " + 
                        "connectionId: {1} channelId: {2} NetworkError: {3}  msg:{4}",
                        hostId, connectionId, ReliableChannelId, (NetworkError)error, msg));
                }

                if (!retVal)
                {
                    LogHandler.LogError("Send failure: Disconnecting Error " + ((NetworkError)error).ToString());
                    PersistentData.ErrorMessageForMenu = "Send failure: "+((NetworkError)error).ToString();
                    HandleDisconnect();
                }
            }
            catch (Exception e)
            {
                LogHandler.LogError("Send failure: Disconnecting" + e);
                PersistentData.ErrorMessageForMenu = "Send failure: Disconnecting" + e;
                HandleDisconnect();
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// Sends "CONNECT:" followed by the client GUID, the letter X, the spectate flag and a
        /// code, separated by semicolons; a false result also sets the menu error text and Update
        /// then disconnects back to the menu.
        /// </summary>
        private bool Connect()
        {
            try
            {
                string connectMsg = string.Format("CONNECT:{0};X;{1};{2}", PersistentData.ClientGUID,
                    PersistentData.SpectateOnlyFlag, PersistentData.ValidClashCashCode);
                LogHandler.Log("CONNECT TO SERVER: " + connectMsg);  // name follows a semi colon delimiter, set it once
                bool retval = Send(connectMsg);
                if (!retval)
                {
                    LogHandler.LogError("CONNECT TO SERVER " + GameController.ServerIP + " FAILED: ");
                    PersistentData.ErrorMessageForMenu = " CONNECT TO SERVER " + GameController.ServerIP + " FAILED: ";
                }
                return retval;
            }
            catch (ArgumentNullException ae)
            {
                gameController.status.Connected = false;
                LogHandler.LogError("CONNECT TO SERVER " + GameController.ServerIP + " FAILED: " + ae);
                PersistentData.ErrorMessageForMenu = " CONNECT TO SERVER " + GameController.ServerIP + " FAILED: " + ae;
            }
            return false;
        }

        public IEnumerator CoroutineSendReady()
        {


            // Waits in real time, so a paused or scaled game clock does not stretch the delay.
            yield return new WaitForSecondsRealtime(1.0f); // give the instance of the clent a chance to come online

            // Polls every five seconds while a logged-in player's lifetime stats are not yet
            // valid; players who are not logged in skip the wait, and their stats are sent as they
            // stand.
            while (!RewardsHandler.LifetimeStatsValid && ControlCenter.IsPlayerLoggedIn)
            {
                LogHandler.Assert(RewardsHandler.LifetimeStatsValid, "Life time stats aren't valid! Waiting.");
                yield return new WaitForSecondsRealtime(5.0f);
            }

            // Players who are not logged in always send the white ion trail key instead of their
            // template's choice.
            string msg = GameController.AssembleDataPlayerName(PersistentData.MyPlayerName, new string[] 
                    { PersistentData.PlayerTemplate.ShipTypeKey, PersistentData.PlayerTemplate.ShipSkinKey, 
                    PersistentData.PlayerTemplate.ShipThrusterKey, 
                    (ControlCenter.IsPlayerLoggedIn ? PersistentData.PlayerTemplate.ShipIonTrailKey : "IonColorWhite"),
                    PersistentData.PlayerTemplate.ShipExplosionKey ,PersistentData.PlayerTemplate.ShipBulletKey ,
                    PersistentData.PlayerTemplate.ShipBoosterKey, 
                    PersistentData.LifetimeStats.Item1.ToString(), PersistentData.LifetimeStats.Item2.ToString()  // Kills, wins
            
                    });
            // The player's PlayFab id follows the assembled name data after a semicolon.
            string readyMsg = "READY:" + msg + ";" + PersistentData.MyPlayerPlayfabID;
            LogHandler.Log("Sending Ready() " + readyMsg);

            try
            {
                // Send already disconnects on transport failure; this call adds a disconnect for
                // the not-connected case, and the guard in HandleDisconnect makes a second call
                // harmless.
                if (!Send(readyMsg))
                {
                    HandleDisconnect();
                }
            }
            catch (Exception e)
            {
                LogHandler.LogError("Ready failed: Disconnected" + e);
                PersistentData.ErrorMessageForMenu = " Ready failed: Disconnected" + e;
                HandleDisconnect();
            }
        }

        public void TransmitSpectator(int SpectateShipId, bool active)
        {

            // Format is "Spectate:" then this player's ship id, the watched ship id and 1 or 0 for
            // active, separated by colons.
            string str = string.Format("Spectate:{0}:{1}:{2}", GameController.instance.PlayerShipID,
                    SpectateShipId, active ? 1 : 0);
            try
            {
                if (!Send(str))
                {
                    HandleDisconnect();
                }
            }
            catch
            {
                LogHandler.LogError("TransmitSpector failed: ignoring");
            }
        }

        public void TransmitPing(bool useUdp = false)
        {

            // Example: a lag count of 3 per second with a multiplier of 2 gives 6, lowered to the
            // configured maximum if that is smaller.
            float lps = PingDisplay.LastLagCountPerSecond * GameParameters.NetworkClientThrottleMultiplier;
            lps = Math.Min(lps, GameParameters.NetworkClientThrottleMax);
            // Sends the current fixedTime, which the server's reply carries back for HandlePing to
            // time the round trip, plus the last WebRTC sequence received (0 without WebRTC) and
            // the lag rate.
            string str = string.Format("PING:{0}:{1}:{2}", Time.fixedTime, WebRTC?.LastSeqRx ?? 0, lps);
            try
            {
                // Always goes over the websocket regardless of useUdp; a failed send is left to
                // Send's own disconnect handling.
                Send(str);
            }
            catch (Exception e)
            {
                LogHandler.LogError("TransmitPing failed: ignoring " + e);
            }

        }

        public void TransmitString(string msgStr)
        {
            try
            {
                // Any false result from Send, including the not-connected case, leads to a
                // disconnect and rejoin attempt.
                if (!Send(msgStr))
                {
                    LogHandler.LogError("TransmitInput failed: disconnecting");
                    HandleDisconnect();
                }
            }
            catch (Exception e)
            {
                LogHandler.LogError("TransmitInput failed: disconnecting" + e);
                HandleDisconnect();
            }

        }

        public void ForceNextSyncReliable()
        {
            // Sets the counter one short of the interval so the next increment in SendMsgToServer
            // lands on a multiple of it; with an interval of 10 the counter becomes 9, then 10,
            // and 10 modulo 10 is 0, so that message goes over the websocket.
            PacketsMeantForWebRTC = GameParameters.bNetworkCountUseReliable - 1; // forces next sync msg out to be reliable
        }

        /// <summary>
        /// Sends over WebRTC only when the caller allows it, an id has been assigned and WebRTC is
        /// operational and not shut down; every other case, and any failed WebRTC send, falls
        /// through to Send on the websocket.
        /// </summary>
        public void SendMsgToServer(String msgStr, bool useUdp = false)
        {
            // decide if we should use the UDP connection
            if (useUdp && MyIdWebRtc >= 0 && WebRTC != null && WebRTC.Operational && !WebRTC.IsShutdown)
            {
                // Counted before the interval check; an interval of 0 turns the periodic websocket
                // send off.
                PacketsMeantForWebRTC++;
                // every so often use the reliable connection to refresh the udp (and make sure the server sees us)
                if (GameParameters.bNetworkCountUseReliable == 0 ||
                    PacketsMeantForWebRTC % GameParameters.bNetworkCountUseReliable != 0)
                {

                    // WebRTC data is compressed the same way as websocket data, but carries no
                    // sequence header here.
                    byte[] comppressedMsg = Compression.CompressToByte(Encoding.UTF8.GetBytes(msgStr));

                    if (WebRTC.SendData(comppressedMsg, -1))
                    {
                        return;
                    }
                    else
                    {
                        LogHandler.LogWarning("Webrtc failed trying reliable.");
                    }
                }
            }


            if (!Send(msgStr))
            {
                // Send's own failures already start a disconnect, so this branch mostly catches
                // the not-connected case; an active disconnect only logs.
                if (DisconnectInProgress)
                {
                    LogHandler.Log(" DisconnectInProgress");
                    return;
                }
                LogHandler.LogError("Unable to send via websockets, try to rejoin game");
                HandleDisconnect();
            }
        }

        public void TransmitInput(ObjectControlCommand occ, bool useUdp = false)
        {
            // Input is sent as "OCCINPUT:" plus the serialized command, and may go over WebRTC
            // when useUdp is true.
            string str = "OCCINPUT:" + occ.Serialize();
            try
            {

                SendMsgToServer(str, useUdp);
            }
            catch (Exception e)
            {
                LogHandler.LogError("TransmitInput failed: ignoring" + e);
            }
        }



        public void End()
        {
            string str = "END:";

            try
            {
                // Send handles its own failures, so a false result here is not acted on.
                Send(str);
            }
            catch (Exception e)
            {
                LogHandler.LogWarning("Send End failed: Disconnected" + e);
                PersistentData.ErrorMessageForMenu = "Send End failed: Disconnected" + e;
                HandleDisconnect();
            }

        }

        public void Disconnect()
        {
            string str = "DISCONNECT:";
            LogHandler.LogWarning("sending Disconnect");
            try
            {
                // The finally block runs HandleDisconnect whether Send succeeds, fails or throws;
                // if Send already disconnected, this second call is ignored by the guard.
                Send(str);
            }
            catch(Exception)
            {
                // no need to report this error
            }
            finally
            {
                HandleDisconnect();
            }
        }

        // This is where the dispatch happens for messages this client receives
        private void HandleMessage(string msgStr)
        {

            // Dispatches a decompressed message on its first character, passing handlers the text
            // after the first colon; every exception from a handler is caught and logged so one
            // bad message cannot stop the receive loop.
            if (msgStr == null || msgStr == string.Empty)
            {
                LogHandler.LogError("Empty Data Message");
                return;
            }

            try
            {

                String delimStr = ":";
                int index = msgStr.IndexOf(delimStr);
                // Rejects text with no colon or one at position 0, since the first character is
                // the type and the body follows the colon.
                if (index < 1)
                {
                    LogHandler.LogError("Handle message, body has no delimiter. " + msgStr.Substring(0, Math.Min(msgStr.Length, 100)));
                    return;
                }
                // Only the first colon splits the message, so bodies may contain further colons,
                // such as ping replies.
                string msgBody = msgStr.Substring(index + delimStr.Length);
                if (string.IsNullOrEmpty(msgBody))
                {
                    LogHandler.LogError("Handle message, body bad is empty. " + msgStr);
                    return;
                }

                // Frequent message types are kept out of the log; all others are logged in full.
                if (msgStr[0] != 'S' && msgStr[0] != 'Y' && msgStr[0] != 'P' 
                    && msgStr[0] != 'F' && msgStr[0] !='A' && msgStr[0] != 'Z') // skip echo sync msgs and ping echos
                { 
                    LogHandler.Log("Non State Msg rx rxChannelId " + rxChannelId + " connectionId " +
                        connectionId + " " + msgStr);
                }

                switch (msgStr[0])
                {
                    case 'A':
                        HandleAsteroidDeadMsg(msgBody);
                        break;

                    case 'B':
                        HandleBeginGame(msgBody);
                        break;

                    case 'C':
                        HandleCountSpectators(msgBody);
                        break;

                    case 'D':
                        LogHandler.Log("Received disconnect message: " + msgBody);
                        HandleDisconnectMsg(msgBody);
                        break;

                    case 'E':
                        HandleEndGame(msgBody);
                        break;
                        
                    case 'F':
                        HandleSimpleFireEventMsg(msgBody);
                        break;

                    case 'H':
                        HandleBroadcastMsg(msgBody);
                        break;

                    case 'I':
                        // Receives the whole message so it can be echoed back to the server
                        // unchanged.
                        HandleIdwEBRtc(msgStr, msgBody);
                        break;

                    case 'L':
                        HandleLog(msgBody);
                        break;

                    case 'N':
                        LogHandler.Log("Nameset message: " + msgBody);
                        GameController.instance.HandleNameSet(msgBody);
                        break;

                    case 'P':
                        HandlePing(msgBody);
                        break;

                    case 'R':
                        HandleReject();
                        break;

                    case 'Y':
                        HandleState(msgBody);
                        break;

                    case 'S':
                        HandleState(msgBody);
                        break;

                    case 'T': // start time
                        LogHandler.Log("timeset message " + msgStr);
                        HandleStartTimeSet(msgBody);
                        break;

                    case 'W':
                        LogHandler.Log("WebRtc msg: " + msgStr + ".");
                        // The room is saved before connecting so Update can reconnect to it after
                        // a restart.
                        WebRtcServerRoom = msgBody.Trim();
                        WebRTC.ConnectToServer(WebRtcServerRoom);
                        break;

                    case 'Z':
                        HandleZoneStartTimeSet(msgBody);
                        break;

                    default:
                        LogHandler.LogError("**** Unknown Message!!! " + msgStr);
                        break;
                }
            }
            catch(Exception e)
            {
                LogHandler.LogError(string.Format("Exception {0} in processing message {1}", e, msgStr));
            }
        }

        private void HandleBroadcastMsg(string msgBody)
        {
            LogHandler.LogWarning("Broadcast: " + msgBody);
            // Shown locally only; nothing is sent back.
            BroadcastText.instance.DisplayBroadcast(msgBody, 10);
        }

        public void SendBroadcastMsg(string msgBody)
        {
            LogHandler.LogWarning("Broadcast: " + msgBody);
            BroadcastText.instance.DisplayBroadcast(msgBody, 10);
            // Displays locally first, then sends the text under the same 'H' type that incoming
            // broadcasts use.
            SendMsgToServer("H:" + msgBody);
        }


           /// <summary>
           /// Acts only when the id differs from the current one: sequence tracking is cleared, the
           /// id is stored and the whole message is echoed over the websocket. A repeated id is
           /// ignored, and a failed echo shuts WebRTC down.
           /// </summary>
           void HandleIdwEBRtc(string msgStr, string msgBody)
        {
            int webRtcId;
            if (int.TryParse(msgBody, out webRtcId))
            {
                if (MyIdWebRtc != webRtcId)
                {
                    LogHandler.LogWarning(string.Format("Got new IdWebRTC ID now {0} sending back {1} and clearing webRTC last rx sequence number", 
                        webRtcId, msgStr));
                    // Clearing the last received sequence numbers lets numbering start again under
                    // the new id.
                    WebRTC.ClearPlayersLastRxSeq();
                    MyIdWebRtc = webRtcId;
                    // OK give it back
                    try
                    {
                        if (!Send(msgStr))
                        {
                            LogHandler.LogError("IdWebRTC failed");
                            WebRTC.ShutDownWebRtcForClient();
                        }

                    }
                    catch (Exception e)
                    {
                        LogHandler.LogError("Send IdWebRTC failed " + e);
                        WebRTC.ShutDownWebRtcForClient();
                    }
                }
            }
            else
            {
                LogHandler.LogError("Bad IDWebRTC message " + msgStr);
            }
        }
        private void HandleAsteroidDeadMsg(string msgBody)
        {
            if (string.IsNullOrEmpty(msgBody))
            {
                LogHandler.LogWarning("Ignoring empty HandleAsteroidDeadMsg ");
                return;
            }
            // expect asteroid ids separated by semi colons
            char[] semi = { ';' };
            // Example: "12;15;" has its outer semicolons trimmed to "12;15" and splits into "12"
            // and "15"; an inner empty entry such as in "12;;15" is logged as bad.
            string[] asteroidIdStrs = msgBody.Trim(semi).Split(semi);
            foreach (string AstIdStr in asteroidIdStrs)
            {
                if (!string.IsNullOrEmpty(AstIdStr))
                {
                    int AstrId;
                    if (int.TryParse(AstIdStr, out AstrId))
                    {
                        // Valid ids run from AsteroidStartIndex up to one less than
                        // AsteroidStartIndex plus MaxAsteroids; if the start were 100 with 50
                        // asteroids, ids 100 to 149 pass.
                        if (AstrId < GameParameters.AsteroidStartIndex ||
                            AstrId >= GameParameters.AsteroidStartIndex + GameParameters.MaxAsteroids)
                        {
                            LogHandler.LogError(string.Format("Bad Asteroid id {0} in Dead Asteroids {1}", AstrId, msgBody));
                        }
                        else
                        {

                            // The table slot is cast to Asteroid and an empty slot is skipped
                            // without a log.
                            Asteroid ast = (Asteroid)gameController.AllSpaceGameObjects[AstrId];
                            if (ast != null)
                            {
                                ast.DestroyThisAsteroid(false);
                            }
                        }
                    }
                    else
                    {
                        LogHandler.LogError("Bad Asteroid id in Dead Asteroids event " + msgBody);
                    }
                }
                else
                {
                    LogHandler.LogError("Bad Dead Asteriod " + msgBody);
                }
            }
        }

        private void HandleSimpleFireEventMsg(string msgBody)
        {
            if (string.IsNullOrEmpty(msgBody))
            {
                LogHandler.LogError("Ignoring empty HandleSimpleFireEventMsg");
                return;
            }
            // expect ship ids separated by semi colons
            char[] semi = { ';' };
            // Only whitespace is trimmed here, so a trailing semicolon produces an empty entry
            // that is logged as bad.
            string[] firingShipStr = msgBody.Trim().Split(semi);
            foreach (string SrcIdStr in firingShipStr)
            {
                if (!string.IsNullOrEmpty(SrcIdStr))
                {
                    int SrcId;
                    if (int.TryParse(SrcIdStr, out SrcId))
                    {
                        // Ship ids must lie from 0 to MaxShips minus 1 and index the same object
                        // table as asteroids.
                        if (SrcId < 0 || SrcId >= GameParameters.MaxShips)
                        {
                            LogHandler.LogError(string.Format("Bad ship id {0} in fire event {1}",
                             SrcId, msgBody));
                        }
                        else
                        {

                            Ship ship = (Ship)gameController.AllSpaceGameObjects[SrcId];
                            // This player's own ship is skipped, as is an empty slot.
                            if (ship != null && !ship.IsOneAndOnlyPlayerShip)// no need to set this ourselves
                            {

                                ship.Fire();
                            }
                        }
                    }
                    else
                    {
                        LogHandler.LogError("Bad ship id in fire event " + msgBody);
                    }
                }
                else
                {
                    LogHandler.LogError("Bad HandleSimpleFireEventMsg " + msgBody);
                }
            }
        }


        private void HandleCountSpectators(string msgBody)
        {
            LogHandler.Log("Received Spectator count");
            int count;
            // An unparseable count is ignored without a log and the old count stays.
            if (int.TryParse(msgBody, out count))
            {
                if (count != gameController.SpectatorsCount)
                {
                    LogHandler.LogWarning(string.Format("New spectators count {0}", count));
                }
                gameController.SpectatorsCount = count;
            }
        }

        private void HandlePing(string msgBody)
        {
            if (string.IsNullOrEmpty(msgBody))
            {
                LogHandler.LogWarning("Ignoring empty HandlePing");
                return;
            }
            string[] pingStr = msgBody.Split(':');
            // A valid reply has four colon-separated fields, the first being the fixedTime this
            // client sent in TransmitPing.
            if (pingStr.Length == 4 && float.TryParse(pingStr[0], out float initialPingTime))
            {
                float diff = Time.fixedTime - initialPingTime;
                // Example: sent at 12.50, received at 12.62, diff 0.12 seconds, stored as 120
                // milliseconds; the cast truncates any fraction.
                gameController.LastPingDuration = (int)(diff * 1000.0f);// time ping in milliseconds
            }
            else
            {
                LogHandler.LogWarning("Ignoring bad Ping  " + msgBody);
                return;
            }

            // Use LPS sent back from the server to control our sending speed

            if (int.TryParse(pingStr[3], out int newthrottle) && newthrottle != Throttle)
            {
                // The fourth field is the server's throttle value; an unparseable or unchanged
                // value leaves Throttle as it is.
                LogHandler.Log(string.Format("Throttle changed from {0} to {1}", Throttle, newthrottle));
                Throttle = newthrottle;
            }

        }

        private void HandleStartTimeSet(string msgBody)
        {
            
            float TimeOfStart;
            // An unparseable body leaves the value at 0, which is then stored as the time to game
            // start.
            float.TryParse(msgBody, out TimeOfStart);
            LogHandler.Log("Game starts in " + TimeOfStart+ " seconds");
            GameController.instance.TimeToGameStart = TimeOfStart;
        }

        private void HandleZoneStartTimeSet(string msgBody)
        {
            float TimeOfStart;
            // As with the start time, an unparseable body sets zone time to 0.
            float.TryParse(msgBody, out TimeOfStart);
            StatsHandler.instance.zoneTime = TimeOfStart;
        }
        private void HandleBeginGame(string msgBody)
        {
            LogHandler.Log("Received Begin Game " + msgBody);
            // Log game start event here!
            // This is here because the clients need to log their playfab id to associate it with the
            // match that they were plaing in and to also BE able to log the game in the first place.

            // Log Data

            int playerid = gameController.PlayerShipID;
            // The ship id indexes the PlayFab id array directly; the name falls back to a fixed
            // text when the id is beyond the names array.
            PlayerMatchLog log = new PlayerMatchLog()
            {
                PlayerID = gameController.PlayerPlayfabIDs[playerid],
                PlayerName = (playerid < gameController.PlayerNames.Length) ? gameController.PlayerNames[playerid] : "name missing",
                Kills = -1,
                Winner = false,
                PlayFabBuildName = "FinalPilot.126.1g",
            };
            // The event is posted before local stats are reset and names are set from the message
            // body.
            ControlCenter.instance.PostCustomTitleEvent<PlayerMatchLog>("game_start_desktop", log);
            GameController.instance.ResetPlayerStats();

            GameController.instance.HandleNameSet(msgBody);

            LogHandler.Log(string.Format("Game started! Player Id {0} ", gameController.PlayerShipID));
            // These flags move the client out of pregame into play with doom mode off and edge
            // collision on.
            GameController.instance.GameStarted = true;
            GameController.instance.InPregame = false;
            GameController.instance.gameOver = false;
            GameController.instance.DoomMode = false;
            GameController.instance.ToggleEdgeCollision(true);
            StatsHandler.instance.zoneTime = PlaceZones.instance.TotalZoneClosureTimes; // not actual start time of game
            // reenable chat
            GameController.instance.EnableUI();
            // Entering RespawnMode at game start lets the player respawn.
            PersistentData.ThePlayerStatus = PersistentData.PlayerStatus.RespawnMode; // respawnmode allows respawning (and suppresses sounds'

            // Now that we are playing save the connect info when someone is logged in to playfab store it there
            LogHandler.LogWarning(string.Format("Client is now connecting to a server, save its IP in avatarurl so friends can find us {0}:{1}",
                 PersistentData.ServerIP, PersistentData.ServerPort));
           
            // Saves the player's customization, which carries the server address logged above.
            ControlCenter.instance.SaveCustomizationForClient();

            // count consecuteive logins
            ControlCenter.instance.UpdateConsecutiveLoginStat();
        }
        private void HandleEndGame(string msgBody)
        {

            if (string.IsNullOrEmpty(msgBody))
            {
                LogHandler.LogWarning("Ignoring empty HandleEndGame");
                return;
            }
            try
            {
                // Expects "start;end;winner"; example "10.5;310.5;3" gives a 300-second match and
                // winner 3. Any other field count is logged and ignored, and parse failures are
                // caught below.
                string[] msgParts = msgBody.Split(';');


                LogHandler.LogWarning("Game Over " + msgBody);
                if (msgParts.Length != 3)
                {
                    LogHandler.LogError(string.Format("Bad END GAME message received {0} {1}", msgParts.Length, msgBody));
                    return;
                }

                float StartTime = float.Parse(msgParts[0]);
                float EndTime = float.Parse(msgParts[1]);
                int WinnerId = int.Parse(msgParts[2]);
                float MatchTimeSeconds = EndTime - StartTime;
                GameController.instance.GameEndedTimeStamp = MatchTimeSeconds;

                UIHandler.instance.SetPlayerMatchTime(MatchTimeSeconds);

                // In doom mode the end-game call to action is shown before the winner is handled.
                if (GameController.instance.DoomMode)
                {
                    UIHandler.instance.EndgameCallToAction();
                }


                // A winner id other than -1 goes to VictoryWeWon; with -1 only doom mode shows the
                // stats panel, and outside doom mode nothing more happens.
                if (WinnerId != -1)
                {
                    LogHandler.Assert(gameController.DoomMode, string.Format("HandleEndGame, Not in doom mode and winner declared! {0}", WinnerId));
                    LogHandler.LogWarning(string.Format("HandleEndGame Game over,  WinnerID is {0}.", WinnerId));
                    GameController.instance.VictoryWeWon(WinnerId);
                }
                else if (gameController.DoomMode)
                {
                    LogHandler.LogWarning(string.Format("Game over, We lost {0}.", WinnerId));
                    UIHandler.instance.ActivateStatsPanel(true); // gameover
                }
            }
            catch (Exception e)
            {
                LogHandler.LogError("HandleEndGame Exception on incoming msgBody to client " + e + " Json: " + msgBody);
            }
        }

        private void HandleState(string msgBody)
        {
            if (string.IsNullOrEmpty(msgBody))
            {
                LogHandler.LogError("Ignoring empty HandleState");
                return;
            }

            // Any state message refreshes the received-message time, even one that fails to
            // deserialize below.
            GameController.instance.LastMsgReceived = Time.fixedTime;
            ObjectControlCommand occ = null;
            try
            {
                occ = ObjectControlCommand.CreateFromSerial(msgBody);
            }
            catch(Exception e)
            {
                LogHandler.LogError(string.Format("HandleState Ignoring Exception: {0}", e));
                LogHandler.LogError("HandleState Ignoring Message: " + msgBody);
                return;
            }
            if (occ == null)
            {
                LogHandler.LogError("HandleState error deserializing " + msgBody);
                return; // ignore errors
            }

            // ignore movements of our own ship so we don't have conflict between server version and local

            if (!occ.ControlShipAI && occ.Command == ObjectControlCommand.eCommand.PerformMovement &&
                occ.SpaceObjectId == gameController.PlayerShipID)
            {
                // The server's movement of this player's own ship is skipped unless the AI
                // controls it, so the local position is not overwritten.
                LogHandler.Log(" Skipping my movement");
                return;
            }
            // Added to try to prevent vanishing dots
            // probably caused by server removing the ship before it has transmitted the end game message.
            // no reason to get updates about ships that aren't active
            if (occ.Command != ObjectControlCommand.eCommand.PerformMovement)
            {
                // Non-movement commands are applied even if the target object is missing or
                // inactive.
                gameController.HandleOcc(occ); // if command was setter hanbdle it now
            }
            else if (occ.Command == ObjectControlCommand.eCommand.PerformMovement &&
                gameController.AllSpaceGameObjects[occ.SpaceObjectId] != null &&
                gameController.AllSpaceGameObjects[occ.SpaceObjectId].isActiveAndEnabled)
            {
                // Movement is applied only to objects that exist and are active and enabled.
                gameController.HandleOcc(occ);
            }

        }

        private void HandleLog(string msgBody)
        {
            if (string.IsNullOrEmpty(msgBody))
            {
                LogHandler.LogWarning("Ignoring empty HandleLog");
                return;
            }
            // Server log messages are only written to the local log.
            LogHandler.Log("HandleLog " + msgBody);
        }

        /// <summary>
        /// Removes all paired network host server  resources
        /// </summary>
        public void HandleCleanup()
        {
            // Logs even when no host exists; after removal hostId is -1, so a repeat call does
            // nothing more than log.
            LogHandler.LogWarning(string.Format("Removing Host {0}", hostId));
            if (hostId >= 0)
            {
                NetworkTransport.RemoveHost(hostId);
                hostId = -1;
            }
        }

        private void HandleReject()
        {
            LogHandler.LogWarning("CONNECT TO SERVER REJECTED: game already full");
            // A rejected connect returns to the menu with the full-game message.
            PersistentData.ErrorMessageForMenu = "Game already full";
            HandleDisconnect(true);
        }

        private void HandleDisconnectMsg(string msgBody)
        {
            // The server's body text becomes the menu message, overwriting any earlier one, before
            // returning to the menu.
            PersistentData.ErrorMessageForMenu = msgBody;
            HandleDisconnect(true);
        }

        /// <summary>
        /// Tears down the connection once per instance: clears the end-game request flag and the
        /// static instance, disconnects the transport, marks the status disconnected, then either
        /// returns to the menu or asks the UI to rejoin.
        /// </summary>
        public void HandleDisconnect(bool ReturnToMenu = false)
        {
            if (DisconnectInProgress)
            {
                LogHandler.LogWarning("Ignoring disconnect request already disconnecting");
                return;
            }
            DisconnectInProgress = true;

            LogHandler.LogWarning("HandleDisconnect hostId " + hostId);
            // Reset server request flag
            PersistentData.ClientRequestsServerToEndGame = false;
            try
            {
                // Cleared first so Update stops passing data on even if the transport call below
                // throws.
                networkClient = null;
                NetworkTransport.Disconnect(hostId, connectionId, out byte error);
            }
            catch (Exception e)
            {
                LogHandler.LogError(string.Format("Exception ignored: {0}", e));
            }
            finally
            {
                // The status is updated in finally so it reads disconnected even when the
                // transport disconnect fails.
                if (gameController != null && gameController.status != null)
                {
                    gameController.status.Connected = false;
                    gameController.status.SetStatusText();
                }
            }

            if (ReturnToMenu)
            {
                // For logged-in players the stored server address is cleared and saved before
                // leaving to the menu, which is requested after 2 seconds.
                if (ControlCenter.IsPlayerLoggedIn)
                {
                    LogHandler.LogWarning("clearing players server info in playfab AvatarUrl");
                    PersistentData.ServerIP = null; // stop advertising that we are serving
                    ControlCenter.instance.SaveCustomizationForClientOnlyIfLoggedIn();
                }
                UIHandler.ReturnToMenu(2f);
            }
            else
            {
                // Without ReturnToMenu the UI is asked to join a game again from inside the game.
                LogHandler.LogWarning("Rejoin game");
                UIHandler.instance.JoinGameFromGame();
            }
        }
    }
}
