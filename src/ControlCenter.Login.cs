/*
 * Manages the player's PlayFab session. It logs in by username, retries by email when a failed
 * username looks like an email, or uses Steam when Steam is running and no password is given, and
 * it logs out after waiting for pending writes. It also covers contact email, password recovery,
 * group membership checks and writing entity objects. Results reach the UI through callbacks or
 * through the LoginResult and SignUpResult strings, which pollers read under locks. For
 * LoginResult, null means a login is pending, empty means success, and any other text is an error
 * report.
 */
using Assets.Scripts;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = Assets.Scripts.LogHandler;
using LoginResult = PlayFab.ClientModels.LoginResult;

public partial class ControlCenter : MonoBehaviour
{
    #region Instance Methods
    /// <summary>
    /// Reports through ResultCallBack rather than shared state: an empty string means the contact
    /// email was stored, any other text is the PlayFab error report. No AuthenticationContext is
    /// set, so the request relies on the client API's current login.
    /// </summary>
    public void UpdatePlayerEmail(string email, Action<string> ResultCallBack)
    {
        var request = new AddOrUpdateContactEmailRequest
        {
            EmailAddress = email
        };
        PlayFabClientAPI.AddOrUpdateContactEmail(request,
            (result) =>
            {

                ResultCallBack(string.Empty);
                Debug.Log("Successfully updated contact email for user");
            },
            (error) =>
            {
                string errorMsg = error.GenerateErrorReport();
                ResultCallBack(errorMsg);
                Debug.Log(String.Format("Got error AddContactEmail for user {0} ", errorMsg));
            }
        );
    }

    /// <summary>
    /// Unlike UpdatePlayerEmail, this uses an authentication context supplied by the caller. The
    /// outcome goes into SignUpResult, where empty means success. On success the navbar switches to
    /// the login page; on failure the PlayFab error code is also copied to
    /// AccountPage.CurrentError.
    /// </summary>
    void AddContactEmail(string email, PlayFabAuthenticationContext authContext)
    {
        Debug.Log(String.Format("AddContactEmail"));
        var request = new AddOrUpdateContactEmailRequest
        {
            AuthenticationContext = authContext,
            EmailAddress = email
        };
        PlayFabClientAPI.AddOrUpdateContactEmail(request,
            (result) =>
            {
                SignUpResult = string.Empty;
                Debug.Log("Successfully added contact email for user");
                NavbarHandler.instance.OpenLoginPage();
            },
            (error) =>
            {
                SignUpResult = error.GenerateErrorReport();
                AccountPage.instance.CurrentError = error.Error;
                Debug.Log(String.Format("Got error AddContactEmail for user {0} ", SignUpResult));
            }
        );

    }

    /// <summary>
    /// Reads SignUpResult under SignUpLock so a poller gets one consistent value; empty means
    /// AddContactEmail succeeded.
    /// </summary>
    public string GetSignUpResult()
    {
        string result = null;
        lock (SignUpLock)
        {
            result = SignUpResult;
        }
        return result;
    }

    /// <summary>
    /// True when both a stored login name and password exist, or when Steam is initialized and the
    /// Steam user was not marked as not found. For example, with Steam running and no stored
    /// password it is still true, which matches the Steam branch of LogInPlayerWithUserNameOrEmail.
    /// </summary>
    public static bool CanPlayerLogIn => (!string.IsNullOrEmpty(PersistentData.LoginName) && !string.IsNullOrEmpty(PersistentData.LoginPassword)) || (SteamManager.Initialized && !PersistentData.SteamUserNotFound);
    /// <summary>
    /// SoftLogout(false) keeps the navbar visible while the stored credentials log in again. The
    /// navbar is updated with the stored name right away, before the asynchronous login answers,
    /// and only when not in a game.
    /// </summary>
    public void LogOutDummyPlayerLogInCurrentPlayer()
    {
        Debug.LogWarning($"LogOutDummyPlayerLogInCurrentPlayer ");
        instance.SoftLogout(false);
        instance.LogInPlayerWithUserNameOrEmail(PersistentData.LoginName, PersistentData.LoginPassword);
        if((NavbarLoginButton.instance != null) && (UIHandler.InGame == false))
        {
            NavbarLoginButton.instance.HandleLogin(PersistentData.LoginName);
            NavbarLoginButton.instance.ShowNavbar();
        }
    }

    // we are using this for logging in with Steam 
    private void LoggedInSuccess(LoginResult result)
    {
        // Success handler for the Steam login. The profile request is asynchronous, so the shared
        // handler below runs first with the name "Steam". LoginName and the account page's
        // username are filled in later, when the profile arrives.
        PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest { PlayFabId = result.PlayFabId }, profileResult =>
        {
            Debug.LogWarning("Received player profile for " + profileResult.PlayerProfile.DisplayName);
            PersistentData.LoginName = profileResult.PlayerProfile.DisplayName;
            AccountPage.instance.PlayerUsername = PersistentData.LoginName;
        },
        error =>
        {
            Debug.LogError("Errro on GetPlayerProfileRequest " + error.GenerateErrorReport());

        }
        );

        // The empty password skips Steam linking in the shared handler and gives passwordLength 0.
        LoggedInSuccess(result, "Steam", string.Empty);
    }
    
    /// <summary>
    /// Common end of PlayFab username and Steam logins. It stores the entity key, session ticket,
    /// context and PlayFab ID, and sets LoginResult to empty so pollers see success. It then starts
    /// the membership, balance and stats requests. With DoConfirmPasswordCall set, it also reports
    /// success to the change-email flow.
    /// </summary>
    private void LoggedInSuccess(LoginResult result, string username, string password, bool DoConfirmPasswordCall = false)
    {
        Debug.LogWarning($"LoggedInSuccess() ");
        EntityLoggedInPlayer = result.EntityToken.Entity;
        SessionLoggedInPlayer = result.SessionTicket;
        CurrentAuthenticationContext = result.AuthenticationContext;
        PersistentData.MyPlayerPlayfabID = result.PlayFabId;
        LoginResult = string.Empty;
        Debug.Log("Successfully Loggedin user " + username);

        // A non-empty password means this was a username login rather than the Steam path, so with
        // Steam running the two accounts get linked.
        if(SteamManager.Initialized && !string.IsNullOrEmpty(password))
        {
            Debug.LogWarning($"Logged in via Playfab but steam active. Linking accounts!");
            SteamScript.instance.LinkAccountToSteam();
        }

        // A null password gives a length of 0 instead of throwing.
        AccountPage.instance.passwordLength = (password?.Length) ?? 0;
        AccountPage.instance.LoginPasswordField.text = string.Empty;
        // The membership checks build their entity key from EntityLoggedInPlayer, so they have to
        // run after it is assigned above.
        RequestIsLoggedInPlayerAnAdmin(username);
        RequestIsLoggedInPlayerAllowedSpectator();
        UpdateKlinkBalance();
        RewardsHandler.ResetLifetimeStats();
        RewardsHandler.RequestCurrentStats();
        if (DoConfirmPasswordCall)
        {
            AccountPage.instance.LoggedInForChangeEmail(success:true);
        }
    }
    /// <summary>
    /// Checks run in this order. Steam running with an empty password goes to the Steam login.
    /// Otherwise an empty password or username returns early without touching LoginResult, so a
    /// poller keeps seeing the previous value. Otherwise the old session is dropped and a PlayFab
    /// username login starts.
    /// </summary>
    public void LogInPlayerWithUserNameOrEmail(string username, string password, bool DoConfirmPasswordCall = false)
    {
        Debug.LogWarning($"LogInPlayerWithUserNameOrEmail() Logging in user: {username ?? "null string"}");
        if(SteamManager.Initialized && string.IsNullOrEmpty(password))
        {
            SoftLogout();
            // Null marks the login as pending; the Steam success path later sets LoginResult to
            // empty.
            LoginResult = null;
            PersistentData.MyPlayerPlayfabID = string.Empty;
            SteamScript.instance.Login(LoggedInSuccess);
            return;
        }

        if(string.IsNullOrEmpty(password))
        {
            Debug.LogWarning("Empty password when Logging in");
            return;
        }

        if (string.IsNullOrEmpty(username))
        {
            Debug.LogWarning("Empty username when Logging in");
            return;
        }

        SoftLogout();
        // Null marks the login as pending until a callback writes either an empty string or an
        // error report.
        LoginResult = null;
        PersistentData.MyPlayerPlayfabID = string.Empty;
        PlayFabClientAPI.LoginWithPlayFab(new LoginWithPlayFabRequest
        {
            Username = username,
            Password = password
        },
        (result) =>
        {
            LoggedInSuccess(result, username, password, DoConfirmPasswordCall);
        },
        (error) =>
        {
            // A failed username login whose input passes AccountPage.IsEmail is retried as an
            // email login. LoginResult stays null until that second attempt finishes, and it
            // reports to the change-email flow itself.
            if (AccountPage.IsEmail(username))
            {
                LoginWithEmail(username, password, DoConfirmPasswordCall);
                return;
            }

            LoginResult = error.GenerateErrorReport();

            Debug.LogWarning(String.Format("Got error logging in {0} err: {1} ", username, LoginResult));
            if (DoConfirmPasswordCall)
            {
                AccountPage.instance.LoggedInForChangeEmail(success:false);
            }
        }
        );
    }

    /// <summary>
    /// Works in two steps: an email login, then GetAccountInfo to learn the username. LoginResult
    /// becomes empty only after both steps succeed; a failure in either step writes the error
    /// report. This path keeps its own bookkeeping instead of calling the shared LoggedInSuccess,
    /// so Steam linking and the rewards-stat requests are not made here.
    /// </summary>
    void LoginWithEmail(string email, string password, bool DoConfirmPasswordCall = false)
    {
        SoftLogout();
        PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest
        {
            Email = email,
            Password = password
        }, (emailLoginResult) =>
        {
            Debug.Log("Successfully Loggedin user via email " + email + " now getting username");
            EntityLoggedInPlayer = emailLoginResult.EntityToken.Entity;
            SessionLoggedInPlayer = emailLoginResult.SessionTicket;
            CurrentAuthenticationContext = emailLoginResult.AuthenticationContext;
            PersistentData.MyPlayerPlayfabID = emailLoginResult.PlayFabId;
            // The username is looked up with the PlayFab ID just stored from the email login.
            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest
            {
                PlayFabId = PersistentData.MyPlayerPlayfabID
            }, (result) =>
            {
                var username = result.AccountInfo.Username;
                PersistentData.MyPlayerName = username;
                PersistentData.LoginName = username;
                AccountPage.instance.GetComponent<AccountPage>().PlayerUsername = username;
                AccountPage.instance.GetComponent<AccountPage>().LoginUsernameField.text = username;
                // Saved under the "UserName" key in PlayerPrefs, so it persists on this device.
                PlayerPrefs.SetString("UserName", username);
                Debug.Log("Successfully Loggedin user via email " + email + " username is " + username);
                LoginResult = string.Empty;
                // The password is known to be non-empty here, because
                // LogInPlayerWithUserNameOrEmail returned early on an empty one.
                AccountPage.instance.passwordLength = password.Length;
                RequestIsLoggedInPlayerAnAdmin(username);
                RequestIsLoggedInPlayerAllowedSpectator();
                UpdateKlinkBalance();

                if(DoConfirmPasswordCall)
                {
                    AccountPage.instance.LoggedInForChangeEmail(success:true);
                }
            },
            (error) =>
            {
                if (DoConfirmPasswordCall)
                {
                    AccountPage.instance.LoggedInForChangeEmail(success:false);
                }
                LoginResult = error.GenerateErrorReport();
                Debug.LogWarning(String.Format("Got error on GetAccountInfo in {0} err: {1} ", email, LoginResult));
            });
        },
            (error) =>
            {
                if (DoConfirmPasswordCall)
                {
                    AccountPage.instance.LoggedInForChangeEmail(success:false);
                }
                LoginResult = error.GenerateErrorReport();
                Debug.LogWarning(String.Format("Got error logging in {0} err: {1} ", email, LoginResult));
            });
    }

    /// <summary>
    /// Confirms a password by logging in again with DoConfirmPasswordCall set. The answer arrives
    /// through AccountPage.LoggedInForChangeEmail, and the current session is replaced, because
    /// login starts with SoftLogout.
    /// </summary>
    public void CheckCorrectPassword(string username, string password)
    {
        LogInPlayerWithUserNameOrEmail(username, password, true);
    }

    /// <summary>
    /// Reads LoginResult under LoginLock: null while pending, empty on success, error text
    /// otherwise.
    /// </summary>
    public string GetLoginResult()
    {
        string result = null;
        lock (LoginLock)
        {
            result = LoginResult;
        }
        return result;
    }

    /// <summary>
    /// Starts the customization save first, then leaves the real Logout to a coroutine that waits
    /// for pending writes. The animated cursor stays on during that wait.
    /// </summary>
    public void PlayerMenuSignOut()
    {
        PersistentData.ThePlayerStatus = PersistentData.PlayerStatus.Offline;
        AnimatedCursor.instance.ActivateAnimatedCursor(true);
        RewardsHandler.ResetLifetimeStats();
        // Write customization if logged in
        SaveCustomizationForClientOnlyIfLoggedIn();
        StartCoroutine(WaitForCustomizationThenLogout());
    }

    IEnumerator WaitForCustomizationThenLogout()
    {
        Debug.LogWarning(String.Format("Wait for writes before logging out. IsLeaderBoardWriteInProgress {0} CustomizationWriteInProgressAvatarURL: {1} ", IsLeaderBoardWriteInProgress, CustomizationWriteInProgressAvatarURL));
        // Checks every 5 seconds of real time, unaffected by Time.timeScale, at most 12 times,
        // which is about 60 seconds. The first check comes only after the first 5-second wait,
        // even if nothing is pending.
        int retry = 12;
        while(retry > 0)
        {
            yield return new WaitForSecondsRealtime(5);
            if (IsLeaderBoardWriteInProgress || CustomizationWriteInProgressAvatarURL)
            {
                Debug.LogWarning(String.Format("Waiting to logout. CustomizationWriteInProgressAvatarURL: {0} IsLeaderBoardWriteInProgress: {1} retry: {2} ", CustomizationWriteInProgressAvatarURL, IsLeaderBoardWriteInProgress, retry));
            }

            // if the writes are done then we are done here
            if(IsLeaderBoardWriteInProgress == false && CustomizationWriteInProgressAvatarURL == false)
            {
                break;
            }

            // else continue
            retry--;
        }

        // if writes are timed out then go ahead but log as error
        if (IsLeaderBoardWriteInProgress || CustomizationWriteInProgressAvatarURL)
        {
            Debug.LogError(String.Format("Shutting down but writes still in progress: CustomizationWriteInProgressAvatarURL: {0} IsLeaderBoardWriteInProgress: {1} ", CustomizationWriteInProgressAvatarURL, IsLeaderBoardWriteInProgress));
        }

        // actually log out now
        Logout();
        // Turns off the cursor that PlayerMenuSignOut switched on.
        AnimatedCursor.instance.ActivateAnimatedCursor(false);
    }

    /// <summary>
    /// Full logout. It clears the SDK credentials, navbar state, context, entity, purchase URL
    /// flags, balance, ship template, stored password, games-played count, admin flag and name. The
    /// booster key goes back to "DefaultBoost" rather than empty. It then picks a random guest ship
    /// and opens the home page. Resetting IsPlayerAdmin lets the next login query admin membership
    /// again.
    /// </summary>
    public void Logout()
    {
        Debug.Log("ControlCenter.Logout()");
        RewardsHandler.ResetLifetimeStats();
        PlayFabClientAPI.ForgetAllCredentials();//This call will assure that all cache entries belonging to the current PlayFabClientAPI instance are removed and the current PlayFab ID and Session Ticket are cleared from the client.
        IsDummyPlayerLoggedIn = false;
        if (NavbarLoginButton.instance != null)
        {
            NavbarLoginButton.instance.HandleLogout();
        }

        if(NavbarHandler.instance !=null)
        {
            NavbarHandler.instance.HomePage = NavbarHandler.instance.SignedOutHomePage;
        }

        CurrentAuthenticationContext = null;
        EntityLoggedInPlayer = null;
        XsollaPurchaseURLSet = false;
        inProgressSettingURL = false;
        PersistentData.KlinksValid = false;
        PersistentData.Klinks = 0;

        PersistentData.PlayerTemplate.ShipTypeKey = "";
        PersistentData.PlayerTemplate.ShipSkinKey = "";
        PersistentData.PlayerTemplate.ShipThrusterKey = "";
        PersistentData.PlayerTemplate.ShipBulletKey = "";
        PersistentData.PlayerTemplate.ShipBoosterKey = "DefaultBoost";
        PersistentData.PlayerTemplate.ShipExplosionKey = "";
        PersistentData.PlayerTemplate.ShipIonTrailKey = "";
        PersistentData.LoginPassword = "";
        PersistentData.TotalGamesPlayed = 0;
        PersistentData.IsPlayerAdmin = false;
        PersistentData.MyPlayerName = string.Empty;

        if (UIHandler.instance != null)
        {
            UIHandler.instance.SelectRandomGuestShip();
        }

        if(NavbarHandler.instance != null)
        {
            NavbarHandler.instance.OpenHomePage();
        }


    }

    /// <summary>
    /// Lighter logout used before each new login. It clears the SDK credentials, the dummy-player
    /// flag and the lifetime stats. CurrentAuthenticationContext and EntityLoggedInPlayer stay
    /// until the next successful login overwrites them. Passing false keeps the navbar shown.
    /// </summary>
    public void SoftLogout(bool hideNavabar = true)
    {
        Debug.Log($"ControlCenter SoftLogout");
        RewardsHandler.ResetLifetimeStats();
        PlayFabClientAPI.ForgetAllCredentials();//This call will assure that all cache entries belonging to the current PlayFabClientAPI instance are removed and the current PlayFab ID and Session Ticket are cleared from the client.
        IsDummyPlayerLoggedIn = false;
        if (NavbarLoginButton.instance != null && hideNavabar)
        {
            NavbarLoginButton.instance.HandleLogout();
        }


    }

    /// <summary>
    /// The outcome goes only to PasswordRecovery's success or failure handlers; nothing is returned
    /// or stored here.
    /// </summary>
    public void RecoverPassword(string email)
    {
        PlayFabClientAPI.SendAccountRecoveryEmail(new SendAccountRecoveryEmailRequest
        {
            Email = email,
            TitleId = PlayFabSettings.TitleId
        }, (result) =>
        {
            Debug.Log($"RecoverPassword Email sent");
            PasswordRecovery.instance.EmailSuccess();
        }, (error) =>
        {
            Debug.LogError("Email failed: " + error.GenerateErrorReport());
            PasswordRecovery.instance.EmailFailure();
        }
        );
    }

    /// <summary>
    /// True only for an in-range index whose PlayFab ID is non-empty and doesn't start with
    /// GuestPlayerPlayfabPrefix. An out-of-range index logs an error and returns false; an empty
    /// slot returns false silently.
    /// </summary>
    public bool IsPlayerNonGuest(int playerId)
    {
        if (playerId >= 0 && playerId < GameController.instance.PlayerPlayfabIDs.Length)
        {
            string playfabId = GameController.instance.PlayerPlayfabIDs[playerId];

            if (!string.IsNullOrEmpty(playfabId) && !playfabId.StartsWith(ControlCenter.GuestPlayerPlayfabPrefix))
            {
                return true;
            }
        }
        else
        {
            Debug.LogError($"Bad playerID passed to IsPlayerNonGuest {playerId} of {GameController.instance.PlayerPlayfabIDs.Length} ");
        }

        return false;

    }

    /// <summary>
    /// The home page target is set at once, but the navbar name only changes when GetAccountInfo
    /// answers. An empty request asks about the current session's own account.
    /// </summary>
    public void NavbarLoginCheck()
    {
        
        Debug.Log("performing login check");
        if (IsPlayerLoggedIn)
        {
            string playerName;
            NavbarHandler.instance.HomePage = NavbarHandler.instance.SignedInHomePage;

            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest
            {
            }, (result) =>
            {
                playerName = result.AccountInfo.TitleInfo.DisplayName;
                NavbarLoginButton.instance.HandleLogin(playerName);
                Debug.Log("Login check positive " + playerName);
            }, (error) =>
            {
                Debug.LogError("GetAccountInfo Error " + error.GenerateErrorReport());
            });

        }
        else
        {
            NavbarHandler.instance.HomePage = NavbarHandler.instance.SignedOutHomePage;
            Debug.Log("Guest player currently");
        }
    }


    /// <summary>
    /// Skips the query once IsPlayerAdmin is true, so the flag stays set until Logout clears it. It
    /// asks whether the logged-in entity belongs to a fixed group, and any error counts as not
    /// admin. The username is only used in the log.
    /// </summary>
    public void RequestIsLoggedInPlayerAnAdmin(string username)
    {
        if (PersistentData.IsPlayerAdmin == false)
        {
            if (IsPlayerLoggedIn)
            {
                 PlayFab.GroupsModels.EntityKey EntityGroup = new PlayFab.GroupsModels.EntityKey();
                 EntityGroup.Id = "ACD4708CFD8D6A38";
                 EntityGroup.Type = "group";
                 PlayFab.GroupsModels.EntityKey entityPlayer = new PlayFab.GroupsModels.EntityKey();
                 entityPlayer.Id = EntityLoggedInPlayer?.Id;
                 entityPlayer.Type = EntityLoggedInPlayer?.Type;
                 PlayFabGroupsAPI.IsMember(
                     new PlayFab.GroupsModels.IsMemberRequest
                     {
                         Entity = entityPlayer,
                         Group = EntityGroup
                     },
                     result => 
                     { 
                         Debug.LogWarning("Player  " + username + "  is  " + (result.IsMember ? "" : "NOT") + " an admin!");
                         PersistentData.IsPlayerAdmin = result.IsMember;
                     },
                     error => 
                     {
                         Debug.LogWarning("Player is not an admin. Error: " + error.GenerateErrorReport());
                         PersistentData.IsPlayerAdmin = false;
                     }
                 );
            }
            else
            {
                Debug.LogError("RequestIsLoggedInPlayerAnAdmin Player not logged in");
            }
            
        }
    }


    /// <summary>
    /// Works like the admin check, but for a different fixed group. The query only runs while
    /// IsPlayerAuthorizedSpectator is false, and an error sets the flag to false.
    /// </summary>
    public void RequestIsLoggedInPlayerAllowedSpectator()
    {
        Debug.Log($"RequestIsLoggedInPlayerAllowedSpectator {PersistentData.IsPlayerAuthorizedSpectator}");
        if (PersistentData.IsPlayerAuthorizedSpectator == false)
        {
            if (IsPlayerLoggedIn)
            {
                PlayFab.GroupsModels.EntityKey SpectatorGroup = new PlayFab.GroupsModels.EntityKey();
                // make active spectator group
                SpectatorGroup.Id = "C487D671514F7D8F";
                SpectatorGroup.Type = "group";
                PlayFab.GroupsModels.EntityKey entityPlayer = new PlayFab.GroupsModels.EntityKey();
                entityPlayer.Id = EntityLoggedInPlayer?.Id;
                entityPlayer.Type = EntityLoggedInPlayer?.Type;
                PlayFabGroupsAPI.IsMember(
                    new PlayFab.GroupsModels.IsMemberRequest
                    {
                        Entity = entityPlayer,
                        Group = SpectatorGroup
                    },
                    result => 
                    { 
                        Debug.LogWarning("Player is " + (result.IsMember ? "" : "NOT") + " in Spectator Group!");
                        PersistentData.IsPlayerAuthorizedSpectator = result.IsMember;
                    },
                    error => 
                    {
                        Debug.LogWarning("Player is not allowable spectator. Error: " + error.GenerateErrorReport());
                        PersistentData.IsPlayerAuthorizedSpectator = false;
                    }
                );
            }
            else
            {
                Debug.LogError("RequestIsLoggedInPlayerAllowedSpectator Player not logged in");
            }
            
        }
    }


    /// <summary>
    /// Returns true or opens the login page; callers should treat false as "the login page is
    /// shown, stop here".
    /// </summary>
    public bool IsPlayerLoggedInIfNotOpenLogin()
    {
        if(IsPlayerLoggedIn)
        {
            return true;
        }

        NavbarHandler.instance.OpenLoginPage();
        return false;
    }

    /// <summary>
    /// Returns at once; the write happens in a coroutine, and its outcome arrives only through
    /// ResultCallBack.
    /// </summary>
    public void WritePlayerObject(string dictionaryName, Dictionary<string, string> data, Action<string> ResultCallBack, int retryNumber = 5, float waitTime = 0)
    {
        StartCoroutine(CoroutineWritePlayerObject(dictionaryName, data, ResultCallBack, retryNumber, waitTime));
    }

    IEnumerator CoroutineWritePlayerObject(string dictionaryName, Dictionary<string, string> data, Action<string> ResultCallBack, int retryNumber, float waitTime)
    {
        Debug.LogWarning($"CoroutineWritePlayerObject {dictionaryName} Waiting for login before continuing... ");

        // Because this is a do-while, the wait and login check run at least once, even with
        // retryNumber 0. With the default 5, it checks at most five times, waiting waitTime real
        // seconds before each check.
        do
        {
            yield return new WaitForSecondsRealtime(waitTime);

            if (IsPlayerLoggedIn)
            {
                break;
            }

            --retryNumber;
        } while (retryNumber > 0);

        // Written with the current context, the one ReadPlayerObject reads with.
        if (CurrentAuthenticationContext == null)
        {
            // The go/no-go test is the stored context, not IsPlayerLoggedIn. So when the retries
            // run out, the write still goes ahead if a context is present.
            Debug.LogError($"WritePlayerObject {dictionaryName} not logged in");
            ResultCallBack?.Invoke($"WritePlayerObject {dictionaryName} not logged in");
            yield break;
        }
        // Writes one object named dictionaryName, with the dictionary as its data, onto the entity
        // from the current context. The callback gets an empty string on success and the error
        // report otherwise.
        PlayFabDataAPI.SetObjects(new PlayFab.DataModels.SetObjectsRequest
        {
            Entity = new PlayFab.DataModels.EntityKey { Id = CurrentAuthenticationContext.EntityId, Type = CurrentAuthenticationContext.EntityType },
            Objects = new List<PlayFab.DataModels.SetObject> { new PlayFab.DataModels.SetObject { ObjectName = dictionaryName, DataObject = data } }
        }, result =>
        {
            Debug.Log($"WritePlayerObject {dictionaryName} written");
            ResultCallBack?.Invoke(string.Empty);
        }, error =>
        {
            Debug.LogError($"WritePlayerObject {dictionaryName} error: {error.GenerateErrorReport()}");
            ResultCallBack?.Invoke(error.GenerateErrorReport());
        });
    }
    #endregion

}
