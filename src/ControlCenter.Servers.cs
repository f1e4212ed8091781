/*
 * Handles the PlayFab side of the game. It logs in a dummy player by custom ID, fetches a title
 * entity token with retries, and lists the multiplayer servers of every region before requesting
 * details for each one into AvailableServers. It also keeps the agent's connected-player list in
 * step with joins and leaves, pads that list with dummy IDs to close matchmaking, posts title
 * events, and runs a delayed shutdown. The server listing reads TitleEntityToken through
 * GetTitleAuthContext, so GetTitleEntitytoken must have succeeded before StartGetAllServerInfo is
 * called. Progress across the per-region callbacks is shared through SummariesReceived,
 * SummaryEntriesExpected, SummaryEntriesReceived and SummaryError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using Newtonsoft.Json;
using PlayFab.AuthenticationModels;
using PlayFab.ClientModels;
using PlayFab.MultiplayerModels;
using PlayFab.MultiplayerAgent.Model;
using PlayFab.ServerModels;
using IngameDebugConsole;
using Assets.Scripts;
using ConnectedPlayer = PlayFab.MultiplayerAgent.Model.ConnectedPlayer;
using WriteTitleEventRequest = PlayFab.ServerModels.WriteTitleEventRequest;


public partial class ControlCenter : MonoBehaviour
{

    void LoginDummyPlayer(string sDummyName, Action<string> onSuccessCallback = null)
    {
        LogHandler.Log("LoginDummyPlayer() " + sDummyName);

        // Resets the status so code polling IsDummyPlayerLoggedIn and DummyPlayerLogInFailed sees
        // a fresh attempt; both false means the request is still pending.
        DummyPlayerEntityId = null;
        DummyPlayerEntityType = null;
        IsDummyPlayerLoggedIn = false;
        DummyPlayerLogInFailed = false;


        try
        {

            // CreateAccount is false, so the login succeeds only for a custom ID that already
            // exists; an unknown ID ends in the error callback.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest()
            {
                CustomId = sDummyName,
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = false
            },
            (result) =>
            {
                // Keeps the authentication context and entity from the response;
                // IsDummyPlayerLoggedIn is set only after both entity fields are filled.
                CurrentAuthenticationContext = result.AuthenticationContext;
                DummyPlayerEntityId = result.EntityToken.Entity.Id;
                DummyPlayerEntityType = result.EntityToken.Entity.Type;
                IsDummyPlayerLoggedIn = true;
                LogHandler.LogWarning($"LoginDummyPlayer success \"{sDummyName}\",  DummyPlayerEntityId: {DummyPlayerEntityId}, DummyPlayerEntityType {DummyPlayerEntityType}, authenticationContext: {CurrentAuthenticationContext} ");


                if (onSuccessCallback != null)
                {
                    // On success the callback always receives an empty string.
                    onSuccessCallback(String.Empty);
                }

            },
                (error) => {
                    // The error report is kept in LoginResult so the failure text stays readable
                    // after the callback returns.
                    LoginResult = error.GenerateErrorReport();
                    LogHandler.LogError("LoginDummyPlayer Got error for " + sDummyName + ": " + LoginResult + " ");
                    DummyPlayerLogInFailed = true; }
        );
        }
        catch (Exception e)
        {
            // An exception raised while issuing the request is handled the same way as an error
            // callback: text into LoginResult and the failure flag set.
            LoginResult = e.ToString();
            LogHandler.LogError("LoginDummyPlayer Got exception for " + sDummyName + ": " + LoginResult + " ");
            DummyPlayerLogInFailed = true;

        }
    }







    IEnumerator GetTitleEntitytoken()
    {
        LogHandler.Assert(true, "GetTitleEntitytoken is used only on client currently ");
        LogHandler.Log(string.Format("GetTitleEntitytoken() IsDummyPlayerLoggedIn: {0}", IsDummyPlayerLoggedIn));

        // Cleared first so a token from an earlier attempt is never read while this request is in
        // flight.
        TitleEntityToken = null;
        PlayFabAuthenticationAPI.GetEntityToken(new GetEntityTokenRequest(),
            (result) =>
            {
                TitleEntityToken = result;
                LogHandler.Log(string.Format("GetEntityToken {0} Entity.Type: {1}", TitleEntityToken, TitleEntityToken.Entity.Type));
                LoginResult = null;
                // Title data is loaded only after a token has been obtained.
                StartCoroutine(GetTitleDataAsync());
            }, (error) => {
                string errString = error.GenerateErrorReport();
                // GetEntitytokenRetries is never reset here, so it counts failures across all
                // attempts. Failures 1 to 50 leave the counter below 51 and retry; the 51st
                // failure gives up.
                GetEntitytokenRetries++;

                LogHandler.LogError(string.Format("Will retry {0} of 50, got error GetEntityToken {1} ", GetEntitytokenRetries, errString));
                if (GetEntitytokenRetries < 51)
                {
                    // Restarting the coroutine re-issues the request at once, with no delay
                    // between attempts.
                    StartCoroutine(GetTitleEntitytoken());
                }
                else
                {
                    LogHandler.LogError("giving up we can't start");
                    // The message is stored in PersistentData so the menu can show it. The menu
                    // error is raised only when a UIHandler exists, and the player is then logged
                    // out.
                    PersistentData.ErrorMessageForMenu = "Unable to reach authenticator. Please restart game";
                    DisplayStartupError(PersistentData.ErrorMessageForMenu);
                    if (UIHandler.instance != null)
                    {
                        UIHandler.instance.ActivateMenuError();
                    }
                    Logout();
                }


            });
        // The coroutine ends at once; all the work happens in the request callbacks.
        yield break;
    }





    void GetMultiPlayerServers(PlayFabAuthenticationContext authContext, bool shutDownAllServer, List<string> regions)
    {
        LogHandler.Log("GetMultiPlayerServers()");

        PlayFabApiSettings settingsForTitleEntity = PlayFabSettings.staticSettings;
        // Clears the previous results and resets the per-region progress counters before any
        // request is sent.
        AvailableServers.Clear();

        SummaryRegions = regions;
        SummariesReceived = 0;
        SummaryEntriesExpected = new Dictionary<string, int>();
        SummaryEntriesReceived = new Dictionary<string, int>();
        SummaryError = false;


        foreach (var region in regions)
        {
            LogHandler.Log("GetMultiPlayerServers for buildId: " + ServerBuildId + " region: " + region + " ");
            // -1 marks a region whose list has not come back yet. It becomes the summary count on
            // success or 0 on error. Each region must be distinct, since Add throws on a duplicate
            // key.
            SummaryEntriesExpected.Add(region, -1);

            var request = new ListMultiplayerServersRequest
            {
                AuthenticationContext = authContext,
                BuildId = ServerBuildId,
                PageSize = 500,
                Region = region
            };
            // Each region gets its own API instance, built from the static settings and the title
            // auth context passed in.
            var instanceApiToCallWith = new PlayFabMultiplayerInstanceAPI(settingsForTitleEntity, authContext);
            instanceApiToCallWith.ListMultiplayerServers(request,
                (result) => {
                    // Once any detail request has failed, later list results are ignored and
                    // SummariesReceived is not incremented for them.
                    if (SummaryError)
                    {
                        return;
                    }
                    // Each region's response overwrites this field, so it holds only the most
                    // recently received region's list.
                    MultiplayerServerSummaries = result.MultiplayerServerSummaries;
                    SummaryEntriesExpected[region] = MultiplayerServerSummaries.Count;
                    SummariesReceived++;
                    // The received count for a region starts at 0 and rises once per server whose
                    // details arrive or whose session ID is empty.
                    SummaryEntriesReceived.Add(region, 0);
                    LogHandler.Log($"MultiplayerServerSummaries size {MultiplayerServerSummaries.Count}");
                    foreach (var summary in MultiplayerServerSummaries)
                    {
                        // In shutdown mode every listed server is shut down instead of queried,
                        // and that region's received count stays at 0.
                        if (
                            shutDownAllServer
                             )
                        {
                            LogHandler.LogError("force shutdown on SessionId: " + summary.SessionId + " Region: " + summary.Region + " State: " + summary.State + " ");
                            ShutDownServer(summary.SessionId, summary.Region);
                        }
                        else
                        {
                            LogHandler.Log("Checking server info for SessionId: " + (summary.SessionId ?? "null") + " Region: " + summary.Region + " State: " + summary.State + " ");
                            GetMultiplePlayerServerInfo(summary.SessionId, summary.Region, authContext);
                        }
                    }
                },
                (error) => {
                    string errrString = error.GenerateErrorReport();
                    // A failed region is recorded as expecting 0 entries with 0 received, so it
                    // still counts toward SummariesReceived.
                    LogHandler.LogError("ListMultiplayerServers Got error skipping region " + region + "./nWas the build  created with a logged in PlayFab account in the Unity Editor?\nError " + errrString + " ");
                    SummaryEntriesExpected[region] = 0;
                    SummaryEntriesReceived.Add(region, 0);
                    SummariesReceived++;

                });
        }

    }




    void GetMultiplePlayerServerInfo(string sessionId, string region, PlayFabAuthenticationContext authContext)
    {

        // After any detail failure, no further detail requests are made.
        if (SummaryError)
        {
            return;
        }


        // A server with no session ID cannot be queried, but it is still counted as received so
        // the region's totals can match.
        if (string.IsNullOrEmpty(sessionId))
        {
            LogHandler.Log("Skipping server info empty SessionId");
            SummaryEntriesReceived[region]++;
            return;
        }

        var request = new GetMultiplayerServerDetailsRequest
        {
            AuthenticationContext = authContext,
            BuildId = ServerBuildId,
            SessionId = sessionId,
            Region = region
        };
        var settingsForTitleEntity = PlayFabSettings.staticSettings;
        var instanceApiToCallWith = new PlayFabMultiplayerInstanceAPI(settingsForTitleEntity, authContext);
        LogHandler.Log("GetMultiplePlayerServerInfo for buildId " + ServerBuildId + " sessionId " + sessionId + " ");


        instanceApiToCallWith.GetMultiplayerServerDetails(request,
            (result) => {
                // Only the first port is used, so each server's details must list at least one
                // port.
                string serverAddress = string.Format("{0}:{1}", result.IPV4Address, result.Ports[0].Num);
                AvailableServers.Add(new ServerInfo()
                {
                    buildId = ServerBuildId,
                    IP = result.IPV4Address,
                    Players = result.ConnectedPlayers.Count,
                    Port = result.Ports[0].Num,
                    region = result.Region,
                    ServerId = result.ServerId
                });

                // The counter is keyed by the region reported in the response, which must be one
                // of the requested regions.
                SummaryEntriesReceived[result.Region]++;
                // The "of" figure is the size of the last region's summary list, not a total
                // across all regions.
                LogHandler.Log($"GetMultiplePlayerServerInfo server {AvailableServers.Count} of {MultiplayerServerSummaries.Count} has {result.ConnectedPlayers.Count} Players at {serverAddress}");

            },
            (error) => {
                string getErrString = error.GenerateErrorReport();
                LogHandler.LogError("Got error GetMultiplayerServerDetails " + getErrString + " ");
                // Sets the flag that makes pending list callbacks and any later detail calls
                // return early.
                SummaryError = true;
            }
        );
    }




    public void RemoveAllPlayers()
    {
        LogHandler.Log("RemoveAllPlayers ");
    }


    public void PlayerRemoved(int playerId)
    {
        // Spectator ships are never reported to the agent, matching PlayerAdded.
        if (Ship.IsShipSpectatorOnly(playerId))
        {
            LogHandler.LogWarning($"Not telling playfab about removing spectator {playerId}");
            return;
        }
        // Removals are reported only while the game is running and not in DoomMode.
        if (!GameController.instance.gameOver && (!GameController.instance.DoomMode))
        {
            if ((playerId >= 0) && (playerId < GameController.instance.PlayerPlayfabIDs.Length))
            {
                // A null entry is replaced by a placeholder string, so the lookup below never
                // compares against null.
                var id = GameController.instance.PlayerPlayfabIDs[playerId] ?? "Bad PlayFab Id entry";

                LogHandler.Log("PlayerRemoved PLayfabID: " + id);
                // The match ignores case and removes only the first entry found. If none matches,
                // Remove gets null, the list stays the same, and the unchanged list is still sent.
                var cp = _connectedPlayers.Find(x => x.PlayerId.Equals(id, StringComparison.OrdinalIgnoreCase));

                _connectedPlayers.Remove(cp);
                PlayFabMultiplayerAgentAPI.UpdateConnectedPlayers(_connectedPlayers);
            }
            else
            {
                LogHandler.LogWarning(string.Format("PlayerRemoved Bad playerId {0}", playerId));
            }
        }
    }


    // Hack: informs PlayFab's Matchmaker that this dedicated server instance
    // is full. Fills the list with dummy Player IDs to prevent matchmaking.
    public void MarkGameFull()
    {

        // For example, with MaxPlayerShips at 8 and 3 humans, toFillCount is 5, adding DummyId.0
        // to DummyId.4 for a list of 8. With 8 or more humans, no dummies are added.
        int numHumanPlayers = _connectedPlayers.Count;

        //We add players until the list is full 
        int toFillCount =  GameParameters.MaxPlayerShips - numHumanPlayers;
        LogHandler.LogWarning(string.Format("Marking Game Full in Playfab. Adding {0} dummy players", toFillCount));


        // The event is posted before any dummies are added, so it reports only human players.
        PostCustomTitleEvent("doom_start", "currentPlayerCount", numHumanPlayers);


        if (toFillCount > 0)
        {
            for (int i = 0; i < toFillCount; i++)
            {
                string playerId = "DummyId." + i.ToString();
                _connectedPlayers.Add(new ConnectedPlayer(playerId));
            }

            PlayFabMultiplayerAgentAPI.UpdateConnectedPlayers(_connectedPlayers);
        }

        // When no spectator slots remain, one extra dummy named after NetworkServer.MaxClients is
        // added, which makes the example list 9 entries.
        if (!(GameController.instance.IsSpectateSlotsAvailable()))
        {
            LogHandler.LogWarning("Marking Game Full in Playfab for spectators. Adding 1 dummy players");

            // Fill up one more slot for spectators
            string playerId = $"DummyId.{NetworkServer.MaxClients}";
            _connectedPlayers.Add(new ConnectedPlayer(playerId));

            PlayFabMultiplayerAgentAPI.UpdateConnectedPlayers(_connectedPlayers);
        }
        else
        {
            LogHandler.LogWarning("Leaving game is still open in Playfab for spectators.");
        }

        LogHandler.LogWarning(string.Format("Marked game full with {0} players", _connectedPlayers.Count));
    }


    public void PostCustomTitleEvent<T>(string eventName, T obj)
    {
        Debug.Log("PostCustomTitleEvent " + eventName);

        Dictionary<string, object> pairs = new Dictionary<string, object>();
        // Reads the public properties of the compile-time type T, not of the runtime object, and
        // turns each into a name/value pair of the event body.
        foreach (var attr in typeof(T).GetProperties())
        {
            LogHandler.Log(string.Format("Adding event pair: {0},{1}", attr.Name, attr.GetValue(obj)));
            pairs.Add(attr.Name, attr.GetValue(obj));
        }

        PostCustomTitleEvent(eventName, pairs);

    }

    public void PostCustomTitleEvent(string eventName, string objectName, object obj)
    {
        // Wraps a single name and value as a one-entry body.
        var pairs = new Dictionary<string, object> { { objectName, obj } };
        PostCustomTitleEvent(eventName, pairs);
    }

    public static string CurrentPlayerPlayfabId()
    {
        LogHandler.Assert(true, " Can't use CurretnPlayerFabId on server");
        // Returns a fixed placeholder string instead of an ID when no player is logged in.
        if (!IsPlayerLoggedIn)
        {
            return "not_logged_in";
        }
        return PersistentData.MyPlayerPlayfabID;
    }





    public void PostCustomTitleEvent(string eventName, Dictionary<string, object> pairs)
    {

        try
        {

            var request = new WriteTitleEventRequest
            {
                EventName = eventName,
                Body = pairs
            };

            // The event is written through the server API. Success and failure are only logged,
            // and nothing is returned to the caller.
            PlayFabServerAPI.WriteTitleEvent(request, (result) =>
            {
                // Reference loops are ignored so that serializing a cyclic value for the log line
                // does not throw.
                LogHandler.Log("PostCustomTitleEvent success. eventName: " + eventName + "  object: " + JsonConvert.SerializeObject(pairs, Formatting.Indented, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                }));
            },
            (error) => 
            {
                    LogHandler.LogError("PostCustomTitleEvent error. eventName: " + eventName + "  error: " + error.GenerateErrorReport());
            }
            );
        }
        catch (Exception exc)
        {
            // Exceptions raised while sending are logged and swallowed, so posting an event never
            // throws to the caller.
            LogHandler.LogError($"PostCustomTitleEvent exception.  eventName: {eventName}  exception: {exc}");

        }


    }




    public void PlayerAdded(int playerId)
    {

        // Spectators are left out so the agent's list counts only player ships.
        if (Ship.IsShipSpectatorOnly(playerId))
        {
            LogHandler.LogWarning($"Not telling playfab about spectator {playerId}");
            return;
        }

        // Unlike PlayerRemoved, additions are reported whatever the game state. Adding the same ID
        // twice appends a second entry.
        if ((playerId >= 0) && (playerId < GameController.instance.PlayerPlayfabIDs.Length))
        {
            var playerPlayfabId = GameController.instance.PlayerPlayfabIDs[playerId] ?? "Bad PlayFab Id entry";


            LogHandler.Log("PlayerAdded " + playerPlayfabId);

            _connectedPlayers.Add(new ConnectedPlayer(playerPlayfabId));
            PlayFabMultiplayerAgentAPI.UpdateConnectedPlayers(_connectedPlayers);
        }
        else
        {
            LogHandler.LogWarning(string.Format("PlayerAdded Bad playerId {0}", playerId));
        }
    }


    public static void ShutThisServerDown()
    {
        LogHandler.LogWarning("ShutThisServerDown called");
        // Static entry point that forwards to the single instance.
        instance.OnShutdown();
    }


    public void OnShutdown()
    {
        LogHandler.LogWarning("Server is shutting down");

        // The ShuttingDown flag makes repeat calls log only. Clients are disconnected and the
        // shutdown coroutine starts just once.
        if (!ShuttingDown)
        {
            ShuttingDown = true;
            GameController.instance?.DisconnectAllClients();
            StartCoroutine(Shutdown());
        }
    }

    IEnumerator Shutdown()
    {

        // Marks the player offline and starts the customization save before waiting, since that
        // save can set CustomizationWriteInProgressAvatarURL.
        PersistentData.ThePlayerStatus = PersistentData.PlayerStatus.Offline;

        SaveCustomizationForClientOnlyIfLoggedIn();
        UIHandler.instance.ShutdownDiscord();

        LogHandler.LogWarning("Waiting 5 seconds to force shutdown");
        // The loop always waits once, then checks again every 5 s. retry counts down from 12, so
        // the longest wait is 12 × 5 = 60 s. If no write is pending after the first wait, it quits
        // after 5 s.
        int retry = 12; // time out after 60 seconds
        do
        {
            // Realtime waiting is not affected by Time.timeScale.
            yield return new WaitForSecondsRealtime(5.0f);
            if (IsLeaderBoardWriteInProgress || CustomizationWriteInProgressAvatarURL)
            {
                LogHandler.LogWarning(string.Format("Waiting to shutdown. CustomizationWriteInProgress: {0} IsLeaderBoardWriteInProgress: {1} retry: {2} ", CustomizationWriteInProgressAvatarURL, IsLeaderBoardWriteInProgress, retry));
            }
        }
        while ((--retry > 0) && (IsLeaderBoardWriteInProgress || CustomizationWriteInProgressAvatarURL));
        // Quits anyway after the timeout, logging which write was still pending.
        if (IsLeaderBoardWriteInProgress || CustomizationWriteInProgressAvatarURL)
        {
            LogHandler.LogError(string.Format("Shutting down but CustomizationWriteInProgress: {0} IsLeaderBoardWriteInProgress: {1} ", CustomizationWriteInProgressAvatarURL, IsLeaderBoardWriteInProgress));
        }
        LogHandler.LogError("****** Program now shutting down ***********");

        Application.Quit();
    }




    void OnMaintenance(DateTime? NextScheduledMaintenanceUtc)
    {
        // Only the date part of the maintenance time is logged.
        LogHandler.LogWarning("Playfab says Maintenance scheduled for: " + NextScheduledMaintenanceUtc.Value.ToLongDateString());
    }



    void OnAgentError(string error)
    {
        LogHandler.Log("OnAgentError: " + error);
    }







    PlayFabAuthenticationContext GetTitleAuthContext()
    {

        LogHandler.Log("Getting title Entity for authentication");
        LogHandler.Assert(TitleEntityToken != null, "TitleEntityToken not set!");
        // The context uses the title ID as the entity ID, with the token and entity type taken
        // from TitleEntityToken.
        var authenticationContext = new PlayFabAuthenticationContext
        {
            EntityToken = TitleEntityToken.EntityToken,
            EntityId = PlayFabSettings.TitleId,
            EntityType = TitleEntityToken.Entity.Type
        };

        return authenticationContext;
    }

    // starts the sequence for getting server information that will allow initiating
    // connections between peers. This is logged in as a local dummy player, No need to be logged in as real.
    public bool StartGetAllServerInfo(bool shutDownAllServers = false)
    {
        LogHandler.Log("StartGetAllServerInfo");

        // Cleared even when the check below fails, so a false return leaves no stale servers.
        AvailableServers.Clear();

        if ((ServerBuildId == null) || (AllRegionInfo == null))
        {
            LogHandler.LogWarning("Bad ServerBuildID " + (ServerBuildId ?? "null") + " or AllRegionInfo");
            // Returns false before any request is sent. A true return means the region requests
            // were started, not that they finished.
            return false;
        }


        var regions = AllRegionInfo;
        var titleAuth = GetTitleAuthContext();
        GetMultiPlayerServers(titleAuth, shutDownAllServers, regions);

        return true;

    }




}
