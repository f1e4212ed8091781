using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using Assets.Scripts;
using PlayFab;
using PlayFab.AuthenticationModels;
using PlayFab.ClientModels;
using PlayFab.DataModels;
using PlayFab.GroupsModels;
using PlayFab.MultiplayerModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using EntityKey = PlayFab.ClientModels.EntityKey;

public partial class ControlCenter : MonoBehaviour
{
    public static ControlCenter instance;
    public Canvas CanvaStartupErrors;

    private static string SignUpResult;
    public static string LoginResult;
    
    public static bool LoadCustomizationsInProgress; 
    
    //Cached Data Storage - Title data, logged in credentials, etc...
    [HideInInspector] public List<PlayFab.ClientModels.CatalogItem> CatalogItemsStorage;
    public static bool IsPlayerLoggedIn
    {
        get { return !IsDummyPlayerLoggedIn && PlayFabClientAPI.IsClientLoggedIn(); }
    }
    public static bool IsDummyPlayerLoggedIn { get; set; }
    public static bool DummyPlayerLogInFailed { get; set; }
    private static string PlayFabId;
    private static PlayFabAuthenticationContext CurrentAuthenticationContext;
    private static List<PlayFab.MultiplayerAgent.Model.ConnectedPlayer> _connectedPlayers;
    private static List<MultiplayerServerSummary> MultiplayerServerSummaries;
    private static GetEntityTokenResponse TitleEntityToken;

    private static string ServerBuildId;
    private static string ServerBuildName;

    public bool CustomizationWriteInProgressAvatarURL;
    public bool CustomizationWriteAfterCompletionRequestedAvatarURL;
    public bool CustomizationWriteAfterCompletionRequested;

    private const string ClashCashServerKey = "ClashCashServer";
    private const string ClashCashServerIPKey = "ClashCashServerIP";
    private const string ClashCashServerPortKey = "ClashCashServerPort";
    private const string ClashCashServerExpirationKey = "ClashCashServerExpiration";
    private const string ClashCashCodeKey = "ClashCashCodeV92";

    public static bool AvailableServersValid
        {
            get
            {
                if (SummaryRegions == null || SummariesReceived != SummaryRegions.Count)
                    return false;
                if (SummaryError)
                {
                    //If an error occurred, then we return immediately after clearing the Available Servers list.
                    AvailableServers.Clear();
                    return true;
                }

                //We now check to see if all regions have received the expected number of creation entries.
                foreach (var region in SummaryRegions)
                {
                    int entriesExpected = SummaryEntriesExpected[region];
                    if (entriesExpected < 0)
                        return false;
                    if (entriesExpected != SummaryEntriesReceived[region])
                        return false;
                }

                //All regions have received their entries.
                return true;
            }
        }
    
    private static Dictionary<string, int> SummaryEntriesExpected;
    private static Dictionary<string, int> SummaryEntriesReceived;
    
    private EntityKey EntityLoggedInPlayer;
    private string SessionLoggedInPlayer;
    private bool CheckOnPurchaseRunning;

    public string DummyPlayerEntityId;
    
    private string DummyPlayerEntityType;

    //XSolla information
    public const string Platform = "desktop";
    private static string ProviderToken;
    private static string PlayFabOrderId;
    
    private string url;
    private bool XsollaPurchaseURLSet;

    private bool inProgressSettingURL;
    private bool GettingXSollaTokenonTimeout;
    private int PaymentTokenFailCount;
    private float TimeToTGetXSollaTokenAgainAttempt;
    private bool StartedKlinKPurchase;
    private int GetEntitytokenRetries;
    private IEnumerator GetClashInfoCoroutine;

    // Use this for initialization
    public void Awake()
    {
        LogHandler.Log("ControlCenter Awake for " + Platform);

#if IOGAME
        LogHandler.Log("Selected IOGAME");
#endif
#if PLAYFAB_SERVER
        LogHandler.Log("Selected PLAYFAB_SERVER");
#endif
#if CLIENT
        LogHandler.Log("Selected Client");
#endif
        if (GameParameters.IsSteamBuild)
            LogHandler.Log("Steam enabled");
        else
            LogHandler.Log("Steam disabled");


        if (!ControlCenterAwoke)
        {
            if (!PersistentData.HasMenuRunAtLeastOnce)
            {
               if (SceneManager.GetActiveScene().buildIndex != UIHandler.MenuSceneIndex)
                {
                    LogHandler.LogWarning("Starting MenuScene as it hasn't been run once.");

                    SceneManager.LoadScene(UIHandler.MenuSceneIndex);
                    return;
                }

                PersistentData.HasMenuRunAtLeastOnce = true;
            }

            LogHandler.Log(
                $"Universal Timestamp: {DateTime.Now.ToUniversalTime()}  Local: {DateTime.Now.ToLocalTime()}  ControlCenter Awake. We better be first if not check Script Execution order!!");
            ControlCenterAwoke = true;
            instance = this;

            DisplayLoadingHomeScreen(true);

            DontDestroyOnLoad(gameObject);

            AvailableServers = new List<ServerInfo>();

            PlayFabId = string.Empty;
            XsollaPurchaseURLSet = false;
            inProgressSettingURL = false;
            GettingXSollaTokenonTimeout = false;

            LoadCustomizationsInProgress = false;
            CustomizationWriteAfterCompletionRequested = false;

            LogHandler.Log("Fetching current graphics/sound settings");

            if (!PlayerPrefs.HasKey("VolumeLevel"))
            {
                //Volume level should not exceed 1.
                LogHandler.Log($"Creating VolumeLevel {PersistentData.VolumeLevel} ");
                PlayerPrefs.SetFloat("VolumeLevel", 1f);
            }

            PersistentData.VolumeLevel = PlayerPrefs.GetFloat("VolumeLevel");
            LogHandler.Log($"PlayerPrefs VolumeLevel  VolumeLevel {PersistentData.VolumeLevel} ");

            if (!PlayerPrefs.HasKey("ShipSensitivity"))
            {
                LogHandler.Log(
                    $"Creating ShipSensitivity {PersistentData.ShipSensitivity} ");
                PlayerPrefs.SetFloat("ShipSensitivity", 0.5f);
            }

            PersistentData.ShipSensitivity = PlayerPrefs.GetFloat("ShipSensitivity");
            LogHandler.Log($"PlayerPrefs ShipSensitivity {PersistentData.ShipSensitivity} ");

            if (!PlayerPrefs.HasKey("ShipShieldGlow"))
            {
                LogHandler.Log (
                    $"Creating ShipShieldGlow {PersistentData.ShipShieldGlow} ");
                PlayerPrefs.SetInt("ShipShieldGlow", PersistentData.ShipShieldGlow ? 1 : 0);
            }

            PersistentData.ShipShieldGlow = PlayerPrefs.GetInt("ShipShieldGlow") != 0;
            LogHandler.Log($"PlayerPrefs ShipShieldGlow ShipShieldGlow {PersistentData.ShipShieldGlow} ");
            PersistentData.GraphicsQuality = PlayerPrefs.GetInt("GraphicsQuality", PersistentData.GraphicsQuality);
            UpdateQualitySettings();

            if (string.IsNullOrEmpty(PlayFabSettings.TitleId))
                PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";
            LogHandler.Log("Title Id " + PlayFabSettings.TitleId + " StaticSettings " +
                      PlayFabSettings.staticSettings.TitleId);
            GetEntitytokenRetries = 0;
            StartCoroutine(GetTitleEntitytoken());
        }
        else
        {
            LogHandler.LogWarning("Control center ignoring additional wake up call.");
        }

        LogHandler.Log("Exiting ControlCenter Awake");
    }

    IEnumerator GetTitleDataAsync()
    {
        LogHandler.Log("GetTitleDataAsync");

        // A player login returns the title data when complete However player login can fail for so many reasons
        // We try 10 times
        for (var LoginTry = 1; LoginTry <= 10; ++LoginTry)
        {
            LogHandler.Log($"GetTitleDataAsync Log In try {LoginTry} of 10");

            yield return new WaitForSecondsRealtime(0.3f);

            var timeOut = Time.unscaledTime + 30;
            {
                const string CustomID = "CustomIdUsedBeforePlayerLoginToGetTitleData";
                LoginDummyPlayer(CustomID,  null);
                while (IsDummyPlayerLoggedIn == false)
                {
                    LogHandler.LogWarning("GetTitleDataAsync Login Waiting another 1s. Time left: " +
                              (timeOut - Time.unscaledTime));
                    yield return new WaitForSecondsRealtime(1.0f);

                    //Time out or login failed
                    if (Time.unscaledTime > timeOut || DummyPlayerLogInFailed)
                    {
                        LogHandler.LogWarning("GetTitleDataAsync Login timed out " + (Time.unscaledTime > timeOut) +
                                  " or failed " + DummyPlayerLogInFailed + ". try " + LoginTry + " failed");
                        break;
                    }
                }

                if (IsDummyPlayerLoggedIn)
                {
                    LogHandler.LogWarning("GetTitleDataAsync Login Dummy Player success");
                    break;
                }
            }
        }

        //Worked?
        if (IsDummyPlayerLoggedIn == false || !PlayFabAuthenticationAPI.IsEntityLoggedIn())
        {
            LoginResult = "GetTitleDataAsync " +
                          $"Unable to login for title data {LoginResult} " +
                          $"DummyPlayerLogInFailed {DummyPlayerLogInFailed}  " +
                          $"PlayFabAuthenticationAPI.IsEntityLoggedIn: {PlayFabAuthenticationAPI.IsEntityLoggedIn()}";
            DisplayStartupError(LoginResult);
            Logout();
            yield break;
        }

        LogHandler.LogWarning("Finished login Dummy Player to GetTitleDataAsync for GameParameters");

        LogHandler.Assert(IsDummyPlayerLoggedIn && PlayFabAuthenticationAPI.IsEntityLoggedIn(),
            " Not logged in for GetTitleDataAsync ");


        // Second stage - get title data
        // Generally works first time
        var startTime = Time.unscaledTime;
        for (var LoginTry = 1; LoginTry <= 10; ++LoginTry)
        {
            LogHandler.Log($"GetTitleDataAsync GetTitleData try {LoginTry} of 10");

            yield return new WaitForSecondsRealtime(0.25f);

            var timeOut = Time.unscaledTime + 60;
            {
                new GameParameters();
                PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), OnTitleDataSuccess, OnPlayFabFailure);
                yield return new WaitForSecondsRealtime(1.0f);

                while (OnTitleDataSuccessCalled == false &&
                       GameController.GameParametersSetup == false)
                {
                    if (Time.unscaledTime > timeOut)
                    {
                        LogHandler.LogWarning($"GetTitleDataAsync GetTitleData  try {LoginTry} failed");
                        break;
                    }

                    LogHandler.LogWarning(
                        $"GetTitleDataAsync Waiting another .5s  Time left: {timeOut - Time.unscaledTime}s");
                    yield return new WaitForSecondsRealtime(1.0f);
                }

                if (GameController.GameParametersSetup || OnTitleDataSuccessCalled)
                {
                    LogHandler.LogWarning(
                        "GetTitleDataAsync GetTitleData done. " +
                        $"OnTitleDataSuccessCalled: {OnTitleDataSuccessCalled} " +
                        $"GameController.GameParametersSetup: {GameController.GameParametersSetup} " +
                        $"Took {Time.unscaledTime - startTime}s");
                    break;
                }
            }
        }

        if (GameController.GameParametersSetup == false && OnTitleDataSuccessCalled == false)
        {
            LoginResult = "GetTitleDataAsync No response for GetTitleData() " + LoginResult +" ";
            DisplayStartupError(LoginResult);
            Logout();
            yield break;
        }


        LogHandler.Log("Exiting GetTitleDataAsync");
    }

    // Switch the graphics settings based on PersistentData.GraphicsQuality
    private void UpdateQualitySettings()
    {
        QualitySettings.SetQualityLevel(PersistentData.GraphicsQuality, applyExpensiveChanges: true);
    }

    void OnServerActive()
    {
        LogHandler.Log("Server request Start From Agent Activation");
    }

    private void DisplayLoadingHomeScreen(bool active)
    {
        LogHandler.Log($"Startup Loading screen {active}");

        if (CanvaStartupErrors == null)
        {
            LogHandler.LogError("Unable to find CanvaStartupErrors");
            return;
        }

        CanvaStartupErrors.gameObject.SetActive(active);
    }

    private void DisplayStartupError(string error)
    {
        LogHandler.LogError("Startup Error " + error);
        
        if (CanvaStartupErrors == null)
        {
            LogHandler.LogError("Unable to find CanvaStartupErrors");
            return;
        }

        CanvaStartupErrors.gameObject.SetActive(true);

        GameObject goStartupErrors = GameObject.Find("TextStartupErrors");
        if (goStartupErrors != null)
        {
            Text textStartupErrors = goStartupErrors.GetComponent<Text>();
            if (textStartupErrors != null)
                textStartupErrors.text = "Fatal Startup Error On Network:\n\n" + error;
        }
    }

    public void UpdateKlinkBalance()
    {
        LogHandler.Log("UpdateKlinkBalance");
        if (IsPlayerLoggedIn)
        {
            InventoryHandler.instance.GetInventory(true); // refreshes the klink balance
        }
    }

    public void BuyKlinks()
    {
        if (IsPlayerLoggedInIfNotOpenLogin())
        {
            if (XsollaPurchaseURLSet)
            {
                StartedKlinKPurchase = true;
                WebUtils.OpenWebPage(url);
            }
        }
    }

    // Handle displaying Xsolla purchase URL
    void Update()
    {
        if (!IsPlayerLoggedIn)
        {
            PaymentTokenFailCount = 0;
            GettingXSollaTokenonTimeout = false;
            inProgressSettingURL = false;
            XsollaPurchaseURLSet = false;
        }


        if (GettingXSollaTokenonTimeout && Time.unscaledTime >= TimeToTGetXSollaTokenAgainAttempt)
        {
            LogHandler.LogError(
                $"Trying XSolla getToken again. retry: {PaymentTokenFailCount} of {PaymentTokenFailThreshold}");
            GettingXSollaTokenonTimeout = false;
        }

        //Occasionally we get a 403 not authorized on the payment token of playfab. This causes the getting of the token to stop.
        //Therefore we retry the getting of the token if it fails a few times
        if (SceneRejoiner.SceneRejoinerActive == false && UIHandler.InGame == false)
            if (IsPlayerLoggedIn && PersistentData.KlinksValid && !XsollaPurchaseURLSet &&
                !inProgressSettingURL && !GettingXSollaTokenonTimeout)
            {
                //Set to ns. We have to make sure we dont catch up on spam spams while waiting for the playfab response
                LogHandler.Log("ControlCenter Getting XSolla Token");
                inProgressSettingURL = true;
                XsollaPurchaseURLSet = false;
                LogHandler.Log(
                    $"CurrentAuthenticationContext logged in: {CurrentAuthenticationContext.IsEntityLoggedIn()} Type: {CurrentAuthenticationContext.EntityType} Id: {CurrentAuthenticationContext.EntityId} ");

                var request = new GetPaymentTokenRequest {TokenProvider = "xsolla"};
                request.AuthenticationContext = CurrentAuthenticationContext;
                PlayFabClientAPI.GetPaymentToken(request, result =>
                {
                    if (SceneRejoiner.SceneRejoinerActive || UIHandler.InGame)
                    {
                        inProgressSettingURL = false;
                        LogHandler.Log("Skipping xsolla stuff as we are going back in the game");
                        return;
                    }

                    ProviderToken = result.ProviderToken;
                    PlayFabOrderId = result.OrderId;
                    url = "https://secure.xsolla.com/paystation3/?access_token=[TOKEN]";
                    url = url.Replace("[TOKEN]", ProviderToken);
                    XsollaPurchaseURLSet = true;
                    inProgressSettingURL = false;
                    BeforePurchaseKlinkBlance = PersistentData.Klinks;
                    StartCoroutine(CheckOnPurchase());
                }, error =>
                {
                    LogHandler.LogError("GetPaymentToken failed " + error.GenerateErrorReport());
                    LogHandler.LogError(
                        $"CurrentAuthenticationContext logged in: {CurrentAuthenticationContext.IsEntityLoggedIn()} Type: {CurrentAuthenticationContext.EntityType} Id: {CurrentAuthenticationContext.EntityId} ");
                    ++PaymentTokenFailCount;
                    if (PaymentTokenFailCount < PaymentTokenFailThreshold)
                    {
                        inProgressSettingURL = false;
                        GettingXSollaTokenonTimeout = true;
                        TimeToTGetXSollaTokenAgainAttempt = Time.unscaledTime + 10.0f;
                    }
                    else
                    {
                        LogHandler.LogError("Unable to get Xsolla Payment token. Stopping retries");
                    }
                });
            }
    }

    //Used to stop the server from running for ever if the client exits before client.
    public void ResetServerDeadmanSwitch()
    {
        DeadmanExitTime = Time.fixedUnscaledTime + GameParameters.sTimeToDeadmanExit;
        DeadmanRecycleServerTime = -1.0f;
    }

    public void GetNewKlinkBalance()
    {
        LogHandler.Log("Starting CheckOnPurchase to get new klink balance");
        BeforePurchaseKlinkBlance = PersistentData.Klinks;
        StartedKlinKPurchase = true;
        StartCoroutine(CheckOnPurchase());
    }

    private IEnumerator CheckOnPurchase()
    {
        //Multiple events can start this co-routine. Stop it if this is the case
        if (CheckOnPurchaseRunning)
        {
            LogHandler.Log("CheckOnPurchase klinks co-routine stopping as a another version is already running");
            yield break;
        }

        CheckOnPurchaseRunning = true;
        while (true)
        {
            var inGame = UIHandler.InGame;
            // Occasionally the check on purchase is still running when we go into the game, exit if this happens
            if (SceneRejoiner.SceneRejoinerActive || inGame)
            {
                LogHandler.LogWarning("CheckOnPurchase klinks co-routine stopping as we are in game");
                break;
            }

            // Don't do anything until the purchase URL has been hit
            if (StartedKlinKPurchase == false)
            {
                yield return new WaitForSeconds(3.0f);
                continue;
            }

            LogHandler.Log(
                $"CheckOnPurchase Klinks: {PersistentData.Klinks} inGame: {inGame} PersistentData.KlinksValid: {PersistentData.KlinksValid} BeforePurchaseKlinkBlance: {BeforePurchaseKlinkBlance}");
            if (PersistentData.KlinksValid == false ||
                BeforePurchaseKlinkBlance != PersistentData.Klinks)
                //If klinks is no longer undefined, it means we have started, and completed a purchase
                break;

            LogHandler.Log("CheckOnPurchase co-routine checking klink balance");
            UpdateKlinkBalance();
            yield return new WaitForSeconds(5.0f);
        }

        LogHandler.Log(
            $"CheckOnPurchase co-routine stopping new balance: {PersistentData.Klinks} ");
        BeforePurchaseKlinkBlance = -1;
        StartedKlinKPurchase = false;
        XsollaPurchaseURLSet = false; //Reset so Xsolla token will be re-fetched
        CheckOnPurchaseRunning = false;
    }

    public void LoginDummyPlayerForServerLockDataToken()
    {
        const string customID = "CustomIdUsedToGetServerLockData";
        LogHandler.LogWarning("LoginDummyPlayerForServerLockDataToken");
        LoginDummyPlayer(customID, null);
    }

    public void LoginDummyPlayerForClashCashServerDataToken()
    {
        string customID = "CustomIDUsedToGetClashCashServer";
        LogHandler.LogWarning("LoginDummyPlayerForClashCashServerDataToken " + customID);
        LoginDummyPlayer(customID, null);
    }
}
