/*
 * Picks a game server for this client through a static state machine that moves forward one step
 * per call to PickServerStateMachine, after StartPickingServer has armed it. Each round waits a
 * random time and checks an overall deadline, then asks ControlCenter for the server list. It
 * joins a server that has room, or, when the Clash Cash subsystem is on, one particular server. If
 * no server has room, a dummy player reads and writes a shared lock key, and only the client whose
 * key survives two matching reads starts a new server. All state is held in static fields.
 * Asynchronous ControlCenter callbacks set the next state, while the in-flight states fall through
 * the default case and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Runtime.InteropServices;
using Assets.Scripts;
using IngameDebugConsole;


namespace Assets.Scripts
{
    public class Matchmaker{
        /// <summary>
        /// Absolute Time.fixedTime deadline set once in Initialize. It is checked only after each
        /// random wait, so it limits the whole pick, including every retry round.
        /// </summary>
        static float PickServerDeadmanTimer;
        static string NewServerSessionId;
        /// <summary>
        /// Matching lock reads still needed before starting a server: 2 after writing a new key, 1
        /// when a read finds our own unexpired key already stored.
        /// </summary>
        static int KeyReadCounter;
        /// <summary>
        /// Format is "ClientGUID;expiry as DateTime.ToBinary;readable local expiry and time zone
        /// name". Readers split on ';' and need exactly three fields.
        /// </summary>
        static string OurLockKey;
        static bool ServerPicked = false;
        /// <summary>
        /// Shared fixedTime deadline, reused by the random pre-check wait and by the pauses before
        /// each confirming lock read.
        /// </summary>
        static float TimeToWaitDuringServerPick = 0;
        /// <summary>
        /// NotStarted, WaitWhileReturningToMenu, Done and the in-flight states ReadingLockKey,
        /// WritingLockKey and StartingNewServer have no case in the switch. The machine stays in
        /// them until a callback or an outside call sets a new state.
        /// </summary>
        enum PickServerStates { NotStarted,  Initialize, WaitBeforeDeadman, WaitingBeforeDeadmanCheck, LookingForOpenServer, PrepareToReadLockKey, ConfirmReadyToReadLockKey, ReadLockKey, GenerateKey, WriteLockKey, WritingLockKey, WaitingAfterWriteKey, ConfirmLockKey, ReadingLockKey, StartNewServer, StartingNewServer, WaitWhileReturningToMenu, LogOutDummyPLayerLoginPlayer, WaitForLoginPlayer, Done};
        static PickServerStates PickServerState = PickServerStates.NotStarted;
        /// <summary>
        /// Null IP and port -1 mean the Clash Cash server is not yet known. This class only resets
        /// them, and LookingForOpenServer waits until the IP becomes non-null.
        /// </summary>
        public static string ClashCashServerIP = null;
        public static int ClashCashServerPort = -1;
        /// <summary>
        /// Makes sure the Clash Cash info request is sent only once per pick, because Initialize
        /// clears it.
        /// </summary>
        public static bool RequestedClashServerInfo = false;
        static float TimeToStopWaitingForClashServerInfo = 0;
        public static bool ForceServerSelectedTrue = false; // don't bother connecting for testing purposes
        /// <summary>
        /// Requires both flags, so a server chosen before the dummy/real player handoff has
        /// finished does not yet count as ready.
        /// </summary>
        public static bool ServerReady { get {  return ServerPicked && PickServerState == PickServerStates.Done; } }
        /// <summary>
        /// Only resets state here; the real work happens on later PickServerStateMachine calls.
        /// Calling it again restarts a pick from the beginning.
        /// </summary>
        public static void StartPickingServer()
        {
            LogHandler.Log("StartPickingServer()");
            PickServerState = PickServerStates.Initialize;
            ServerPicked = false;
            if (ForceServerSelectedTrue)
            {
                LogHandler.LogWarning("Matchmaker forced to say server picked");
                // Force mode skips matchmaking and relies on PersistentData.ServerIP already being
                // set.
                LogHandler.Assert(!String.IsNullOrEmpty(PersistentData.ServerIP), "Bad server IP on force mode");
                PickServerState = PickServerStates.Done;
                ServerPicked = true; 
            }
        }

        /// <summary>
        /// Parks the machine in a state that has no case, so later calls do nothing until
        /// StartPickingServer is called again.
        /// </summary>
        public static void SetToWaitingForMenu()
        {
            LogHandler.LogWarning("SetToWaitingForMenu");
            PickServerState = PickServerStates.WaitWhileReturningToMenu;
        }

        /// <summary>
        /// Runs at most one step per call. Steps that start a ControlCenter request first switch to
        /// an in-flight state, and the callback later picks the next state.
        /// </summary>
        public static void PickServerStateMachine()
        {
            switch (PickServerState)
            {
                case PickServerStates.Initialize:
                    LogHandler.Log("PickServerStates.Initialize done");
                    ClashCashServerPort = -1;
                    RequestedClashServerInfo = false;
                    Matchmaker.ClashCashServerIP =  null;
                    NewServerSessionId = null;
                    OurLockKey = null;
                    // Measured from Initialize. Failed lock or server-start attempts that loop
                    // back to WaitBeforeDeadman do not extend it.
                    PickServerDeadmanTimer = Time.fixedTime+GameParameters.MatchmakerDeadmanTimeout;
                    ServerPicked = false;
                    PickServerState = PickServerStates.WaitBeforeDeadman;   
                    break;
                case PickServerStates.WaitBeforeDeadman:
                    // A random delay between the configured min and max staggers retries, so
                    // clients that fail together do not list servers and race for the lock at the
                    // same moment.
                    TimeToWaitDuringServerPick = Time.fixedTime + UnityEngine.Random.Range(GameParameters.MatchmakerMinTimeBetweenWaits, GameParameters.MatchmakerMaxTimeBetweenWaits);
                    PickServerState = PickServerStates.WaitingBeforeDeadmanCheck;
                    break;
                case PickServerStates.WaitingBeforeDeadmanCheck:
                    if (Time.fixedTime >= TimeToWaitDuringServerPick)
                    {
                        LogHandler.Log("PickServerStates.WaitingBeforeDeadmanCheck done");
                        // The deadline is checked only here, so a request already in flight is not
                        // cut short by it.
                        if (Time.fixedTime >= PickServerDeadmanTimer)
                        {
                            LogHandler.LogWarning("PickServerDeadmanTimer expired, we can't find a server");
                            // NotStarted has no case, so the machine stops here until it is
                            // restarted.
                            PickServerState = PickServerStates.NotStarted;
                            PersistentData.ErrorMessageForMenu = "Error: Unable to locate a server. Please try again.\n";
                            ControlCenter.instance.LogOutDummyPlayerLogInCurrentPlayer();
                            UIHandler.ReturnToMenu(5);
                        }
                        else
                        {
                            LogHandler.Log("PickServerStates.LookingForOpenServer");
                            PickServerState = PickServerStates.LookingForOpenServer;
                            ControlCenter.instance.StartGetAllServerInfo(false);
                        }                        
                    }
                    break;
                // Polls until ControlCenter marks the server list valid.
                case PickServerStates.LookingForOpenServer:
                    if (ControlCenter.AvailableServersValid)
                    {
                        LogHandler.Log($"PickServerStates.LookingForOpenServer GameParameters.cSubsystemClashCash: {GameParameters.cSubsystemClashCash} ");
                        if (GameParameters.cSubsystemClashCash)  {
                            if (!RequestedClashServerInfo)
                            {
                                LogHandler.LogWarning("PickServerStates.LookingForOpenServer RequestClashCashServerInfo ");
                                // Uses unscaledTime, unlike the other timers here, so the
                                // 10-second limit does not change with Time.timeScale.
                                TimeToStopWaitingForClashServerInfo = Time.unscaledTime + 10;
                                ControlCenter.instance.RequestClashCashServerInfo();
                                RequestedClashServerInfo = true;
                                // Returns right away. The next call sees RequestedClashServerInfo
                                // set and waits for ClashCashServerIP to arrive.
                                break;
                            } else if (ClashCashServerIP == null)
                            {
                                if (Time.unscaledTime >= TimeToStopWaitingForClashServerInfo)
                                {
                                    LogHandler.LogError("Didn't get Clash Cash Server Info back in 10 seconds");
                                    ControlCenter.instance.StopClashCashServerInfo();
                                    ControlCenter.ClashCashServerErrorReturnToMenu("Unable to get Cash Clash Server info");
                                }
                                break;
                            } else if (!PersistentData.ValidClashCashCode)
                            {
                                // Remove the cash clash server from the list 
                                foreach (ControlCenter.ServerInfo serverInfo in ControlCenter.AvailableServers)
                                {
                                    if ((serverInfo.IP == ClashCashServerIP) && (serverInfo.Port == ClashCashServerPort))
                                    {
                                        LogHandler.Log("Removed the clash cash server as avaiable");
                                        // The loop breaks right after Remove because changing the
                                        // list breaks the running foreach enumerator. Execution
                                        // then falls through to normal selection without the Clash
                                        // Cash server.
                                        ControlCenter.AvailableServers.Remove(serverInfo);
                                        break;
                                    }

                                }
                            } else {
                                // Go find ip && Port
                                LogHandler.LogWarning("Need to find Clash Cash Server");
                                ControlCenter.ServerInfo clashCashServerInfo = null;
                                foreach (ControlCenter.ServerInfo serverInfo in ControlCenter.AvailableServers) {
                                    // Both IP and port must match, since one IP can host several
                                    // server instances.
                                    if (serverInfo.IP == ClashCashServerIP)
                                    {
                                        LogHandler.LogWarning("Found ClashCashServerIP " + ClashCashServerIP);
                                        if (serverInfo.Port == ClashCashServerPort)
                                        {
                                            LogHandler.LogWarning($"Found ClashCashServerPort {ClashCashServerPort}");
                                            clashCashServerInfo = serverInfo;
                                            break;
                                        }
                                    }
                                }

                                // We found it
                                if (clashCashServerInfo != null) {
                                    LogHandler.LogWarning($"Found Clash Server. Players: {clashCashServerInfo.Players} Using ClashCashServerIP {ClashCashServerIP} ClashCashServerPort {ClashCashServerPort}");
                                    // Players need a free slot, while spectators are also let in
                                    // when the server is exactly full. With MaxPlayerShips 8: 7
                                    // players lets anyone in, 8 lets in spectators only, 9 lets in
                                    // no one.
                                    bool canEnter = (clashCashServerInfo.Players < GameParameters.MaxPlayerShips) || (PersistentData.SpectateOnlyFlag && clashCashServerInfo.Players <= GameParameters.MaxPlayerShips);
                                    if (canEnter){
                                        UIHandler.instance.SubmitServerIP(ClashCashServerIP);
                                        UIHandler.instance.SubmitServerPort(ClashCashServerPort.ToString());
                                        PickServerState = PickServerStates.LogOutDummyPLayerLoginPlayer;
                                        ServerPicked = true;
                                    } else {
                                        ControlCenter.ClashCashServerErrorReturnToMenu("Cash Clash Server no room for " + (PersistentData.SpectateOnlyFlag ? "spectators" : "players"));
                                    }
                                } else {
                                    // Go to start a new server if we are doing spectate only and we are admin.
                                    if (PersistentData.IsPlayerAdmin && PersistentData.SpectateOnlyFlag) {
                                        LogHandler.LogWarning("No cash clash server found. We are spectating and admin so will start a server");
                                        PickServerState = PickServerStates.StartNewServer;
                                    } else {
                                        ControlCenter.ClashCashServerErrorReturnToMenu("Cash Clash Server Not Running");
                                    }
                                }

                                break; // Break no matter what
                            }
                        }
                        
                        // A spectator takes the first server with Players <= MaxPlayerShips.
                        // Anyone else takes the fullest server with a free slot, and the strict >
                        // keeps the earliest server on ties. With max 8 and player counts
                        // [3,5,5,8], a player gets the first 5 and a spectator gets the 3.
                        ControlCenter.ServerInfo bestAvailableServer = null;
                        foreach(ControlCenter.ServerInfo serverInfo in ControlCenter.AvailableServers)
                        {
                            if (PersistentData.SpectateOnlyFlag && (serverInfo.Players <= GameParameters.MaxPlayerShips))
                            {
                                LogHandler.LogWarning($"Found a server that has a spectator slot open: {serverInfo.ServerId} with players: {serverInfo.Players}");
                                bestAvailableServer = serverInfo;
                                break; 
                            }
                            else if (serverInfo.Players < GameParameters.MaxPlayerShips)
                            {
                                if (bestAvailableServer == null)
                                {
                                    bestAvailableServer = serverInfo;
                                }
                                else if (serverInfo.Players > bestAvailableServer.Players)
                                {
                                    bestAvailableServer = serverInfo;
                                }
                            }
                        }
                        if (bestAvailableServer != null)
                        {
                            String serverIP = $"{bestAvailableServer.IP}:{bestAvailableServer.Port}";
                            LogHandler.LogWarning($"Using ServerId: {bestAvailableServer.ServerId} at {serverIP} Server IP: { bestAvailableServer.IP} with players: { bestAvailableServer.Players}");
                            UIHandler.instance.SubmitServerIP(bestAvailableServer.IP);
                            UIHandler.instance.SubmitServerPort(bestAvailableServer.Port.ToString());
                            PickServerState = PickServerStates.LogOutDummyPLayerLoginPlayer;
                            ServerPicked = true;
                        }
                        else
                        {
                            LogHandler.LogWarning("No Servers Available");
                            // No server has room, so the lock protocol decides which client starts
                            // a new one.
                            PickServerState = PickServerStates.PrepareToReadLockKey;
                        }
                    }
                    
                    break;
                case PickServerStates.PrepareToReadLockKey:
                    LogHandler.Log("PickServerStates.PrepareToReadLockKey");
                    // The lock key is read and written as the dummy player. The next state polls
                    // until its entity id appears.
                    ControlCenter.instance.LoginDummyPlayerForServerLockDataToken();
                    PickServerState = PickServerStates.ConfirmReadyToReadLockKey;
                    break;
                case PickServerStates.ConfirmReadyToReadLockKey:
                    if (!String.IsNullOrEmpty(ControlCenter.instance.DummyPlayerEntityId))
                    {
                        LogHandler.Log("ConfirmReadyToReadLockKey done");
                        PickServerState = PickServerStates.ReadLockKey;
                    }
                    break;
                case PickServerStates.ReadLockKey:
                    LogHandler.Log("PickServerStates.ReadingLockKey");
                    // The in-flight state is set before the call. If the callback ran
                    // synchronously, its state change would come after this line instead of being
                    // overwritten by it.
                    PickServerState = PickServerStates.ReadingLockKey;
                    ControlCenter.instance.ReadLockKey((string result) =>
                    {
                        LogHandler.Log("Lock found: " + (result ?? "null") + " ");
                        if (String.IsNullOrEmpty(result))
                        {
                            PickServerState = PickServerStates.GenerateKey;
                            LogHandler.Log("Lock doesn't exist ");

                        } else {
                            // lockData[1] is the ToBinary expiry. The readable third field is only
                            // counted, never parsed.
                            String[] lockData = result.Split(';');
                            if ((lockData.Length == 3) && (long.TryParse(lockData[1], out long expireTime))) {
                                // FromBinary restores the DateTimeKind along with the ticks, and
                                // the checks below log a Kind that is not UTC.
                                DateTime expires = DateTime.FromBinary(expireTime);
                                DateTime universalNow = WebUtils.GetCurrentUniversalTime();
                                if (universalNow.Kind != DateTimeKind.Utc) {
                                    LogHandler.LogError($"Key lock currentUniversalTime not UTC: {universalNow.Kind}");
                                }
                                if (expires.Kind != DateTimeKind.Utc) {
                                    LogHandler.LogError($"Key lock time from Playfab not UTC: {expires.Kind}");
                                }
                                // An expired lock (expiry <= now) can be overwritten with our own.
                                if (expires.CompareTo(universalNow) <= 0) {
                                    LogHandler.Log($"LockTimer Univ expired:  {expires} local expired: {expires.ToLocalTime()} Universal now:  {universalNow} Local: {universalNow.ToLocalTime()} ");
                                    PickServerState = PickServerStates.GenerateKey;
                                } else {
                                    LogHandler.Log($"Key Lock not expired! {expires} now is {universalNow}");
                                    double lockTimeRemaining = (expires - universalNow).TotalSeconds;

                                    // A lock claiming more than 600 seconds (ten minutes) of
                                    // remaining time is overwritten instead of waited on.
                                    if (lockTimeRemaining > 600) {
                                        LogHandler.LogError($"Key lock time is too far in future. Expiring it now {expires} ");
                                        PickServerState = PickServerStates.GenerateKey;
                                    } else {
                                        // By default a valid foreign lock sends the machine back
                                        // to the random wait. The next round relists servers,
                                        // which gives the lock holder time to start one.
                                        PickServerState = PickServerStates.WaitBeforeDeadman;
                                        // Our ClientGUID in a live lock means an earlier write
                                        // landed, so one matching read after 3 seconds is enough.
                                        if (lockData[0] == PersistentData.ClientGUID) {
                                            LogHandler.Log("Found our unexpired Lock key which means our previous write was succesful need to confirm.");
                                            PickServerState = PickServerStates.WaitingAfterWriteKey;
                                            OurLockKey = result;
                                            TimeToWaitDuringServerPick = Time.fixedTime + 3; 
                                            KeyReadCounter = 1;
                                        } else {
                                            // someone else has the lock
                                            ControlCenter.instance.LogOutDummyPlayerLogInCurrentPlayer();
                                        }
                                    }
                                }
                            } else {
                                PickServerState = PickServerStates.GenerateKey;
                                // A lock that does not parse into three fields with a numeric
                                // expiry is treated as absent and replaced.
                                LogHandler.LogError("key Lock is damaged, ignoring it. lock:  " + (result ?? "null"));
                            }

                        }

                    }, (string error) =>
                    {
                        // A read error is handled like a damaged lock, so this client goes on to
                        // write its own key.
                        PickServerState = PickServerStates.GenerateKey;
                        LogHandler.LogError("key Lock is damaged, ignoring it. lock:  " + (error ?? "null"));
                    });
                    break;
                case PickServerStates.GenerateKey:
                    {
                        // A freshly written key needs two matching reads before this client may
                        // start a server.
                        KeyReadCounter = 2;
                        DateTime universalNow = WebUtils.GetCurrentUniversalTime();
                        // Expiry comes from WebUtils network time plus
                        // MatchmakerLockExpirationTime, so different clients compare expiries
                        // against a shared UTC clock.
                        DateTime expirationTimeUniversal = universalNow.AddSeconds(GameParameters.MatchmakerLockExpirationTime);
                        LogHandler.LogWarning($"GenerateKey now local internal: {DateTime.Now} from net {universalNow.ToLocalTime()} will expire local {expirationTimeUniversal.ToLocalTime()} universal: {expirationTimeUniversal}");
                        TimeZoneInfo timeZoneInfoLocal = TimeZoneInfo.Local;
                        OurLockKey = PersistentData.ClientGUID + ";" + expirationTimeUniversal.ToBinary().ToString() + ";" + expirationTimeUniversal.ToLocalTime().ToString() + " " + (timeZoneInfoLocal.IsDaylightSavingTime(expirationTimeUniversal) ? timeZoneInfoLocal.DaylightName : timeZoneInfoLocal.StandardName);

                        PickServerState = PickServerStates.WriteLockKey;
                        LogHandler.Log("GenerateKey " + OurLockKey);
                    }

                    break;
                case PickServerStates.WriteLockKey:
                    LogHandler.Log("WriteLockKey " + OurLockKey);
                    PickServerState = PickServerStates.WritingLockKey;
                        ControlCenter.instance.SetLockKey(OurLockKey, (string result) =>
                        {
                            // The callback reports success as a null or empty result and failure
                            // as an error string.
                            if (String.IsNullOrEmpty(result))
                            {
                                LogHandler.Log("WriteLockKey done " + OurLockKey);
                                PickServerState = PickServerStates.WaitingAfterWriteKey;
                                // Waits 7 seconds before the first confirming read, so a competing
                                // client's write made in that window shows up as a different key.
                                TimeToWaitDuringServerPick = Time.fixedTime + 7;
                            }
                            else
                            {
                                // After a failed write the dummy is logged out and the round
                                // restarts from the random wait.
                                ControlCenter.instance.LogOutDummyPlayerLogInCurrentPlayer();
                                LogHandler.Log("failure setting lock key to " + OurLockKey + "\nError: " + result);
                                PickServerState = PickServerStates.WaitBeforeDeadman;
                            }


                        });
                        break;
                case PickServerStates.WaitingAfterWriteKey:
                    if (Time.fixedTime >= TimeToWaitDuringServerPick)
                    {
                        PickServerState = PickServerStates.ConfirmLockKey;
                        LogHandler.Log("WaitingAfterWriteKey done " + OurLockKey);
                    }
                    break;
                case PickServerStates.ConfirmLockKey:
                    LogHandler.Log("WaitingAfterSetLock done");
                    PickServerState = PickServerStates.ReadingLockKey;
                    ControlCenter.instance.ReadLockKey((string result) =>
                    {

                        if (String.IsNullOrEmpty(result))
                        {
                            LogHandler.Log("Key Lock not found");
                            // The lock vanished between the write and the read, so a fresh one is
                            // written and again needs both confirming reads.
                            PickServerState = PickServerStates.GenerateKey;
                        }
                        else if (result != OurLockKey)
                        {
                            // Another client's key replaced ours, so this client backs off and
                            // retries from the random wait, where the new server may show up in
                            // the list.
                            ControlCenter.instance.LogOutDummyPlayerLogInCurrentPlayer();
                            LogHandler.Log("Key Lock not ours\n" + result + " ours\n" + OurLockKey);
                            PickServerState = PickServerStates.WaitBeforeDeadman;
                        }
                        else
                        {
                            // Trace: after GenerateKey the counter is 2. The first match leaves 1
                            // and waits 2 seconds for another read, and the second match leaves 0
                            // and starts the server. A key found in ReadLockKey starts at 1, so
                            // one match is enough.
                            KeyReadCounter--;
                            if (KeyReadCounter > 0)
                            {
                                LogHandler.Log("Key Lock good, reading again to be sure");
                                TimeToWaitDuringServerPick = Time.fixedTime + 2;
                                PickServerState = PickServerStates.WaitingAfterWriteKey;
                            }
                            else
                            {
                                PickServerState = PickServerStates.StartNewServer;
                                // The dummy player is logged out before the server starts, since
                                // the lock work is done.
                                ControlCenter.instance.LogOutDummyPlayerLogInCurrentPlayer();
                            }

                        }

                    }, (string error) =>
                    {
                        LogHandler.LogError("Unable to confirm lock key will retry. Read error: " + error);
                        ControlCenter.instance.LogOutDummyPlayerLogInCurrentPlayer();
                        PickServerState = PickServerStates.WaitBeforeDeadman;
                    });
                    break;
                case PickServerStates.StartNewServer:
                    LogHandler.Log("Key Lock is ours! Start the server");
                    PickServerState = PickServerStates.StartingNewServer;
                    // A new session GUID is made for each start attempt, including retries after a
                    // failure.
                    NewServerSessionId = Guid.NewGuid().ToString();
                    ControlCenter.instance.StartServerGetIP(NewServerSessionId, (string result) =>
                    {
                        // StartServerGetIP also reports success as a null or empty result.
                        ServerPicked = String.IsNullOrEmpty(result);
                        if (ServerPicked)
                        {
                            LogHandler.LogWarning("We started a server! ");
                            PickServerState = PickServerStates.LogOutDummyPLayerLoginPlayer;
                            ServerPicked = true;
                        }
                        else
                        {
                            LogHandler.LogWarning("Matchmaker failed: Unable to start a server " + result);
                            PersistentData.ErrorMessageForMenu = "Error: Unable to start a server\n" + result;
                            // A failed start goes back to the random wait and retries the whole
                            // round until the deadman deadline runs out.
                            PickServerState = PickServerStates.WaitBeforeDeadman;
                        }
                    });
                    break;
                case PickServerStates.LogOutDummyPLayerLoginPlayer:
                    LogHandler.LogWarning($"IsDummyPlayerLoggedIn: {ControlCenter.IsDummyPlayerLoggedIn} IsPlayerLoggedIn: {ControlCenter.IsPlayerLoggedIn} CanPlayerLogIn: {ControlCenter.CanPlayerLogIn} ");
                    // Finishes at once if the real player is already logged in with no dummy, or
                    // if the player cannot log in at all. Otherwise it asks for the swap and
                    // polls.
                    if ((!ControlCenter.IsDummyPlayerLoggedIn && ControlCenter.IsPlayerLoggedIn) || !ControlCenter.CanPlayerLogIn) {
                        LogHandler.LogWarning("Matchmaking done.");
                        PickServerState = PickServerStates.Done;
                    } else {
                        ControlCenter.instance.LogOutDummyPlayerLogInCurrentPlayer();
                        PickServerState = PickServerStates.WaitForLoginPlayer;
                    }
                    break;
                case PickServerStates.WaitForLoginPlayer:
                    LogHandler.LogWarning("Waitng for logging out dummy player and real player back in");
                    // Polled on each call until the dummy is logged out and the real player is
                    // logged in, or cannot log in.
                    if ((!ControlCenter.IsDummyPlayerLoggedIn) && (ControlCenter.IsPlayerLoggedIn || !ControlCenter.CanPlayerLogIn)) {
                        LogHandler.LogWarning("Logged out dummy player and logged in player if able. Matchmaking done");
                        PickServerState = PickServerStates.Done;
                    }
                    break;
                // Covers NotStarted, Done, WaitWhileReturningToMenu and the in-flight states,
                // which wait for an outside call or a callback.
                default:
                    break;

            }
        }
    }
}
