/*
 * Loads game parameters from PlayFab title data at startup and handles server readiness, the clash
 * cash server lookup, friends, leaderboards, player data and sign-up. After title data arrives,
 * OnTitleDataSuccess deserializes the parameters for the current build and starts
 * FinishUpGetTitleData, which waits for the store catalog and a server build id before setting
 * GameController.GameParametersSetup and opening login. If title data fails, OnPlayFabFailure
 * marks the current values as set up and logs out. Several steps share state through flags and
 * static fields: OnTitleDataSuccessCalled, IsDummyPlayerLoggedIn, AddFriendLastValidErrMsg, the
 * Matchmaker server address and FriendsSetsHandler.FriendsCount.
 */
using Assets.Scripts;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public partial class ControlCenter : MonoBehaviour
{
    /// <summary>
    /// Coroutine that fills Matchmaker with the clash cash server address. A null IP means "still
    /// pending" and a port of -1 means unset. It drops the current session, starts a dummy login,
    /// and waits for it with no time limit, polling every half second of real time.
    /// </summary>
    private IEnumerator GetClashCashServerInfo()
    {
        LogHandler.Log("GetClashCashServerInfo");
        Matchmaker.ClashCashServerIP = null;
        Matchmaker.ClashCashServerPort = -1;

        SoftLogout(true);
        LoginDummyPlayerForClashCashServerDataToken();
        while (!IsDummyPlayerLoggedIn)
        {
            LogHandler.LogWarning("GetClashCashServerInfo waiting for dummy player login");
            // WaitForSecondsRealtime ignores Time.timeScale, so a paused or slowed game does not
            // stretch the poll interval.
            yield return new WaitForSecondsRealtime(.5f);
        }
       
        // On success the tuple's Item1 becomes the IP and Item2 the port.
        ReadClashCashServer((result) => {  
            LogHandler.LogWarning($"Received ClashCashServer {result}");
            Matchmaker.ClashCashServerIP = result.Item1;
            Matchmaker.ClashCashServerPort = result.Item2;
        }, (error) => {
                ClashCashServerErrorReturnToMenu("ReadClashCashServerIP " + error);
                // The empty string, unlike null, ends the wait loop below at once instead of
                // leaving it to run until the timeout.
                Matchmaker.ClashCashServerIP = string.Empty;
            });

        //sometimes this is hanging somehow - put in a safety net for now
        float timeout = Time.unscaledTime + GameParameters.cTimeToWaiForClashCashInfo;
        // The loop ends when the IP becomes non-null (success or error), when UIHandler.InGame
        // turns false, or on timeout. For example, with cTimeToWaiForClashCashInfo at 10 and
        // unscaledTime at 100, it gives up once the time passes 110, checking every 0.25 seconds.
        while (UIHandler.InGame && Matchmaker.ClashCashServerIP == null)
        {
            if (Time.unscaledTime > timeout)
            {
                LogHandler.LogError($"Timed out waiting for Server info {Matchmaker.ClashCashServerIP??"null"} {Matchmaker.ClashCashServerPort} ");
                ClashCashServerErrorReturnToMenu("Timed out waiting for cash Clash Server Info");
                break;
            }
            yield return new WaitForSecondsRealtime(.25f);
        }
        
        LogHandler.LogWarning($"GetClashCashServerInfo exiting {Matchmaker.ClashCashServerIP ?? "null"} : {Matchmaker.ClashCashServerPort}");
    }


    //This needs to be marked explicitly for server to pick it up
    public void Start()
    {
        LogHandler.Log("ControlCenter Startup");
    }

    private IEnumerator ReadyForPlayers()
    {//With running in Docker container, need to delay call of ready for players until the instance is ready
        yield return new WaitForSeconds(.5f);

        LogHandler.Log("ControlCenter ReadyForPlayers");
        PlayFabMultiplayerAgentAPI.ReadyForPlayers();
        
    }

    /// <summary>
    /// Public entry point that returns immediately. The actual ReadyForPlayers call happens half a
    /// second later inside the coroutine.
    /// </summary>
    public void SayReadyForPlayers()
    {
        LogHandler.Log("ControlCenter SayReadyForPlayers");
        StartCoroutine(ReadyForPlayers());
    }

    public void ShutDownServer(string sessionId, string region)
    {
        LogHandler.Assert(false, "not implemented");
        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }
       GetTitleAuthContext();
    }

    /// <summary>
    /// Builds a GameParameters with its constructor defaults and returns it serialized.
    /// VariableName is only logged, and nothing here sends the result anywhere.
    /// </summary>
    private string SetTitleData(string VariableName)
    {
        //This needs arguments passed in
        LogHandler.LogWarning(Time.fixedTime.ToString() + " Setting default parameters in Playfab " + VariableName);

        GameParameters gameParameters = new GameParameters();

        return gameParameters.Serialize();
    }

    private void OnTitleDataSuccess(GetTitleDataResult result)
    {
        LogHandler.LogWarning("GetTitleDataAsync Received titleData!");
        // The flag is set before any parsing, so a second callback is ignored even if the first
        // one threw partway through.
        if (OnTitleDataSuccessCalled)
        {
            LogHandler.LogError("GetTitleDataAsync Skipping duplicate call to OnTitleDataSuccess()");
            return;
        }
        OnTitleDataSuccessCalled = true;

        try
        {
            var stats = result.Data;

            //Use the specific build paramaters from playfab for testing
            string build = "GoLoco";

            if (string.IsNullOrEmpty(build))
            {
                LogHandler.Assert(false, "No dev selected in build options. Using defaults");
            }
            else
            {
                //We want GameParameters.GoLoco.A.b  -not GameParameters.Default when building live

                //This probably should only be for a debug app build and not when sent to Steam when we change
                string lookFor = GetBuildVersion().Replace("FinalPilot", $"GameParameters.{build}");
                LogHandler.Log($"Using {lookFor} ");

                // If title data has no entry for this key, the defaults from SetTitleData are
                // deserialized instead. The game still starts, but with constructor values.
                if (!stats.TryGetValue(lookFor, out string gameParametersSerialized))
                {
                    gameParametersSerialized = SetTitleData(lookFor);
                }

                LogHandler.Assert(gameParametersSerialized != null);
                LogHandler.Log("Title Data:\n" + gameParametersSerialized);
                GameParameters.Deserialize(gameParametersSerialized);
            }
            // Runs after deserialization, so any constants it derives reflect the freshly loaded
            // parameters.
            GameParameters.UpdateConstants();

            //Quick check
            int sumFreighters = 0;
            // Sanity check: the per-zone counts must add up to MaxFreighters. For example, {3, 2,
            // 5} requires MaxFreighters to be 10. A mismatch is only logged and startup continues.
            for (int x = 0; x < GameParameters.FreighterCountByZone.Length; x++)
            {
                sumFreighters += GameParameters.FreighterCountByZone[x];
            }
            if (sumFreighters != GameParameters.MaxFreighters)
            {
                LogHandler.LogError($"Bad GameParameter variables as total freighters in FreighterCountByZone array is {sumFreighters} does not equal MaxFreighters  {GameParameters.MaxFreighters}");
            }
        }
        catch(Exception e)
        {
            // Exceptions from lookup or parsing are logged and swallowed. Net time and
            // FinishUpGetTitleData still start, using whatever parameters were loaded before the
            // failure.
            LogHandler.LogError($"GetTitleDataAsync OnTitleDataSuccess Exception {e}");
        }
        
        LogHandler.Log($"GetTitleDataAsync Bullet speed {GameParameters.ShipBulletSpeed}");
        LogHandler.Log($"GetTitleDataAsync Build Name From Playfab {GetBuildVersion()} ");

        WebUtils.instance.StartGetNetTime();

        StartCoroutine(FinishUpGetTitleData());
    }


    /// <summary>
    /// Runs after title data. It waits for the store catalog, with no timeout, and then for
    /// ServerBuildId, which FindBuildId is expected to fill. The build id wait stops early if an
    /// error message for the menu is set. The menu is unlocked only when no such error exists.
    /// </summary>
    private IEnumerator FinishUpGetTitleData()
    {
        LogHandler.Log("GetTitleDataAsync Coroutine FinishUpGetTitleData");
        if(StoreHandler.instance == null)
        {
            LogHandler.LogError("GetTitleDataAsync StoreHandler.instance == null");
        }
        else
        {
            // Clearing the catalog first matters because the loop treats any non-null
            // AllCatalogItems as loaded. A catalog left over from an earlier run would end the
            // wait before GetCatalog finishes.
            StoreHandler.instance.AllCatalogItems = null;
            StoreHandler.instance.GetCatalog();
            while (StoreHandler.instance.AllCatalogItems == null)
            {
                yield return new WaitForSeconds(.5f);
            }
        }
        LogHandler.Log($"GetTitleDataAsync Finding the build, context {CurrentAuthenticationContext} ");
        FindBuildId();

        while (string.IsNullOrEmpty(ServerBuildId)) //also cancel if PersistentData.ErrorMessageForMenu is something other than ""
        {
            if (!string.IsNullOrEmpty(PersistentData.ErrorMessageForMenu)) { break; }
            yield return new WaitForSeconds(.5f);
        }

        // A non-empty ErrorMessageForMenu leaves GameParametersSetup unset and the loading screen
        // up, so the menu stays blocked.
        if (string.IsNullOrEmpty(PersistentData.ErrorMessageForMenu))
        {
            LogHandler.Log("GetTitleDataAsync Game Parameters Setup");
            DisplayLoadingHomeScreen(false);
            GameController.GameParametersSetup = true;

            //Login - this could be called in the LoginWithPlayFab(playerid) too
            if (SteamManager.Initialized)
            {
                LogHandler.LogWarning("GetTitleDataAsync Steam try to log them in");
                NavbarHandler.instance.OpenLoginPage(); //tries to login with steam thru LoginHandler::Update()
            }
            // now the player can login with steam or Login with email to get some messages
        }
        else
        {
            LogHandler.LogError("Fatal error and will not start the menu canvas: " + PersistentData.ErrorMessageForMenu);
        }
    }

    /// <summary>
    /// Shows the error report to the player. If parameters were never set up, it unblocks startup
    /// with the current in-memory values. It then starts net time and logs out, as the comments
    /// below explain.
    /// </summary>
    private void OnPlayFabFailure(PlayFabError error)
    {
        LogHandler.LogError("OnPlayFabFailure:\n" + error.GenerateErrorReport());
        DisplayStartupError(error.GenerateErrorReport());

        if (!GameController.GameParametersSetup)
        {
            LogHandler.LogError("Cannot retrieve Title Data from PlayFab using Defaults instead! !!! !!!");
            //use current values for game parameters
            DisplayLoadingHomeScreen(false);
            GameController.GameParametersSetup = true;

        }

        WebUtils.instance.StartGetNetTime();
        //Need to logout to get past GetUserInventoryAfterCreatingUser - no other way to clear flag
        LogHandler.LogError("Playfab Logging  out ");

        //This logs you into the server - pfid is on device but you get stuck here logged in
        //If you want to try again it will not restart getting title data so need the logout        
        Logout();
    }

    /// <summary>
    /// Tries each identifier kind in turn; each failure calls AddFriend again with attemptNumber
    /// plus one until attempt 3. The callback gets null on success, or after all four failures, the
    /// last meaningful error message seen.
    /// </summary>
    public void AddFriend(string id, Action<string> resultCallback, int attemptNumber = 0) //attempt 0 - Player Username; attempt 2 - Friend Title Display Name;
    {                                        //attempt 1 - Player Email; attempt 3 - Friend Playfab ID
        LogHandler.LogWarning("adding friend " + id);

        //id can be playfabid,playfabusername,playfabemailaddress,title display name
        AddFriendRequest request = null;
        if (attemptNumber == 0)
        {
             // Resetting only on the first attempt keeps the message across the retry chain but
             // clears one left over from an earlier call. If every attempt fails with only the
             // generic text, that text is what the caller receives.
             AddFriendLastValidErrMsg = "Invalid input parameters";
        }
        switch (attemptNumber)
        {
            case 0:
                request = new AddFriendRequest
                {
                    FriendUsername = id
                };
                break;
            case 1:
                request = new AddFriendRequest
                {
                    FriendEmail = id
                };
                break;
            case 2:
                request = new AddFriendRequest
                {
                    FriendTitleDisplayName = id
                };
                break;
            case 3:
                request = new AddFriendRequest
                {
                    FriendPlayFabId = id
                };
                break;
            default:
                // Here request stays null. The recursion itself only ever passes 0 to 3.
                LogHandler.Assert(false, "invalid attemptNumber");
                break;
        }

        PlayFabClientAPI.AddFriend(request, result =>
        {
            LogHandler.Assert(result.Created, $"PlayFabClientAPI.AddFriend returned created returned false");

            // When Created is false, the count is unchanged and resultCallback is not invoked.
            if (result.Created)
            {
                FriendsSetsHandler.FriendsCount++;
                resultCallback.Invoke(null);
            }
        }, error =>
        {
            LogHandler.LogWarning($"PlayFabClientAPI.AddFriend attemptNumber: {attemptNumber} error.Error: {error.Error} returned: {error.GenerateErrorReport()}");
            // "Invalid input parameters" is the message that is not kept. Any other non-empty
            // message replaces AddFriendLastValidErrMsg, so a later attempt's generic failure
            // cannot hide it.
            if (!string.IsNullOrEmpty(error.ErrorMessage) && error.ErrorMessage != "Invalid input parameters")
            {
                // its meaningful error message
                AddFriendLastValidErrMsg = error.ErrorMessage;
                LogHandler.LogWarning($"Capturing AddFriendLastValidErrMsg: {AddFriendLastValidErrMsg}");
            }
            if (attemptNumber != 3)
            {
                AddFriend(id, resultCallback, attemptNumber + 1);
            }
            else
            {
                resultCallback.Invoke(AddFriendLastValidErrMsg);
            }
        });
    }

    /// <summary>
    /// On success it decrements FriendsSetsHandler.FriendsCount and passes null. On failure it
    /// passes PlayFab's error message, and the count is unchanged.
    /// </summary>
    public void RemoveFriend(string playFabId, Action<string> resultCallback)
    {
        LogHandler.LogWarning("Remove friend " + playFabId);
        var request = new RemoveFriendRequest
        {
            FriendPlayFabId = playFabId,
        };

        PlayFabClientAPI.RemoveFriend(request, result =>
        {
            LogHandler.LogWarning("PlayFabClientAPI.RemoveFriend returned true");
            FriendsSetsHandler.FriendsCount--;
            resultCallback.Invoke(null);
        }, error =>
        {
            LogHandler.LogWarning($"PlayFabClientAPI.RemoveFriend error.Error: {error.Error} returned: {error.GenerateErrorReport()}");
            resultCallback.Invoke(error.ErrorMessage);
        });
    }

    public void GetPlayerStatistic(Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
    {
        var request = new GetPlayerStatisticsRequest { };
        LogHandler.Assert(true, "Used in client");
        // Without a client session it returns without calling either callback, so a caller waiting
        // on them gets no answer. GetFriendsList behaves the same way.
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            LogHandler.LogError("Player not logged in for GetPlayerStatistic()");
            return;
        }
        LogHandler.Log("Starting GetPlayerStatistic");
        PlayFabClientAPI.GetPlayerStatistics(request, resultCallback, errorCallback);
    }

    public void GetFriendsList(Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
    {
        LogHandler.Log("ControlCenter GetFriendsList");

        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            LogHandler.LogError("Player not logged in for friends list");
            return;
        }

        // Steam friends are included and Facebook friends are not. Each profile comes back with
        // avatar, display name, last login, linked accounts, statistics and tags.
        var request = new GetFriendsListRequest
        {
            IncludeFacebookFriends = false,
            IncludeSteamFriends = true,

            ProfileConstraints = new PlayerProfileViewConstraints
            {
                ShowAvatarUrl = true,
                ShowDisplayName = true,
                ShowLastLogin = true,
                ShowLinkedAccounts = true,
                ShowStatistics = true,
                ShowTags = true,
            }
        };

        PlayFabClientAPI.GetFriendsList(request, resultCallback, errorCallback); 
    }

    /// <summary>
    /// With no client session, it logs in with one fixed custom id shared by every caller, creating
    /// that account if it is missing, and sets IsDummyPlayerLoggedIn. Each statistic is then
    /// requested only after that login succeeds. If the login fails, the report goes into
    /// LoginResult and nothing is requested.
    /// </summary>
    public void GetLeaderboardData(params string[] statistics)
    {
        LogHandler.Log("ControlCenter GetLeaderboardData");

        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            //this should not be neccessary.  Issue when changing from clash to joust - need to log out clash cash server
            LoginResult = null;
            var CustomIdGuest = "CustomIdGuestGetLeaderboardData";
            var request = new LoginWithCustomIDRequest
            {
                CustomId = CustomIdGuest,
                CreateAccount = true,
            };
            PlayFabClientAPI.LoginWithCustomID(request, (result) =>
            {
                IsDummyPlayerLoggedIn = true;
                foreach (var statistic in statistics)
                {
                    // RequestLeaderboardData is called with its default alreadyLoggedIn of true
                    // here, so no soft logout follows these requests.
                    RequestLeaderboardData(statistic);
                }
            }, (error) =>
            {
                LoginResult = error.GenerateErrorReport();
                LogHandler.LogError("GetLeaderboardData Got error " + LoginResult);
            });
        }
        else
        {
            foreach (var statistic in statistics)
            {
                RequestLeaderboardData(statistic);
            }
        }
    }

    /// <summary>
    /// True while the StatsCoroutines counter is non-zero.
    /// </summary>
    private static bool IsLeaderBoardWriteInProgress {
        get { return StatsCoroutines != 0; }    
    }

    public void GetPlayersStatistics(int playerId)
    {
        LogHandler.Log($"GetPlayersStatistics player: {playerId}");
        LogHandler.Assert(false, "Stats update should be done only on server");

        StartCoroutine(CooroutineGetPlayerStatistics(playerId));
    }

    private IEnumerator CooroutineGetPlayerStatistics(int playerId)
    {
        LogHandler.Assert(false, "Stats update should be done only on server");
        yield break;
    }

    public void IncrementAndWritePlayerStats(int playerId, Dictionary<int, int> statsIncrements)
    {
        LogHandler.Assert(PlayersStartingStats != null);
        LogHandler.Assert(false, "IncrementAndWritePlayerStats Stats update should be done only on server");
    }

    /// <summary>
    /// Requests up to 100 entries starting from the top position, with display name and avatar for
    /// each. When alreadyLoggedIn is false, both the success and failure callbacks end with
    /// SoftLogout(true) after handling the response.
    /// </summary>
    private void RequestLeaderboardData(string statistic, bool alreadyLoggedIn = true)
    {
        LogHandler.Log("Get Leaderboard Data for " + statistic);
        var request = new GetLeaderboardRequest
        {
            StartPosition = 0,
            StatisticName = statistic,
            MaxResultsCount = 100, //this is limiting the entries displayed on the leaderboard
            ProfileConstraints = new PlayerProfileViewConstraints
            {
                ShowDisplayName = true,
                ShowAvatarUrl = true,
            }
        };

        PlayFabClientAPI.GetLeaderboard(request, result => { OnGetLeaderboardDataSuccess(result, statistic); if(!alreadyLoggedIn) {SoftLogout(true); } }, error => { OnGetLeaderboardDataFailure(error);  if (!alreadyLoggedIn) { SoftLogout(true); } });
    }

    private void OnGetLeaderboardDataSuccess(GetLeaderboardResult result, string statistic)
    {
        LogHandler.Log("ControlCenter OnGetLeaderboardDataSuccess");
        // Passes the statistic name along so LeaderboardHandler knows which board the result
        // belongs to.
        LeaderboardHandler.leaderboardHandler.UpdateLeaderboardFromResult(result, statistic);
    }

    private void OnGetLeaderboardDataFailure(PlayFabError error)
    {
        LogHandler.LogError("Leaderboard fetching error:\n" + error.GenerateErrorReport());
    }

    /// <summary>
    /// Reads the "PlayerData" record that SetUserData writes. If the key is missing, the player is
    /// logged out. If deserialization throws, the error is only logged and the player stays logged
    /// in.
    /// </summary>
    private void OnGetPlayerDataSucess(GetUserDataResult result)
    {
        LogHandler.Log("ControlCenter OnGetPlayerDataSucess");
        try
        {
            if (!result.Data.TryGetValue("PlayerData", out UserDataRecord playerDataRecord))
            {
                LogHandler.LogError("Unable to get PlayerData. Logging player out ");
                Logout();
                return; 
            }
            string playerDataSerialised = playerDataRecord.Value;
            LogHandler.Log("player Data: " + playerDataSerialised);
            PlayerData.Deserialize(playerDataSerialised);
        }
        catch (Exception e)
        {
            LogHandler.LogError($"PlayerData Exception {e}");
        }
        
    }

    /// <summary>
    /// Writes a freshly constructed PlayerData under the "PlayerData" key, replacing whatever value
    /// was stored there. The outcome is only logged; callers get no callback.
    /// </summary>
    private void SetUserData()
    {
        var playerData = new PlayerData();
        var playerDataSerialised = playerData.Serialize();

        var request = new UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>()
            {
                { "PlayerData", playerDataSerialised}
            }
        };

        PlayFabClientAPI.UpdateUserData(request,
            (result) =>
            {
                LogHandler.Log("Successfully updated user data");
            },
            (error) =>
            {
                LogHandler.LogError("Got error setting user data in Playfab " + error.GenerateErrorReport());
            }
        );
    }

    /// <summary>
    /// SignUpResult is cleared at the start, and only the error path sets it again. On failure,
    /// AccountPage also receives the error code. On success, the account is linked to Steam, the
    /// login username field is prefilled, and the email is added as a contact using the new
    /// account's authentication context.
    /// </summary>
    public void SignUpPlayer(string userName, string email, string password)
    {
        LogHandler.Log("ControlCenter SignUpPlayer");

        SignUpResult = null;
        var request = new RegisterPlayFabUserRequest
        {
            Username = userName,
            Password = password,
            Email = email,
            TitleId = "YOUR_TITLE_ID",
            DisplayName = userName
        };


        PlayFabClientAPI.RegisterPlayFabUser(request, (result) =>
        {
            var authenticationContext = result.AuthenticationContext;
            LogHandler.Log("Successfully Signed up user");
            SteamScript.instance.LinkAccountToSteam();
            AccountPage.instance.LoginUsernameField.text = userName;

            AddContactEmail(email, authenticationContext);
        }, (error) =>
        {
            SignUpResult = error.GenerateErrorReport();
            AccountPage.instance.CurrentError = error.Error;
            LogHandler.Log("Got error SignUpPlayerr " + SignUpResult + " ");
        });
    }
}
