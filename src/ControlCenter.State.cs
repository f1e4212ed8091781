/*
 * Declares the ControlCenter partial class's login, server-list and stats fields, and loads a
 * player's ship customization from PlayFab. LoadCustomizationForClient requests the logged-in
 * player's profile, decodes its avatar URL with ImportCustomizationFromAvatarURL and writes the
 * ship template and game count into PersistentData. LoadCustomizationsInProgress blocks
 * overlapping requests and is cleared in both callbacks. RequestShipTemplateFromPlayfab reads a
 * "customization" object for a given PlayFab ID and builds a ShipTemplate from its keys.
 * ClashCashServerErrorReturnToMenu stores an error, resets matchmaking, restores the real player
 * if a dummy account is logged in, and returns to the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using System;

using PlayFab;
using PlayFab.ClientModels;
using Random = UnityEngine.Random;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Assets.Scripts;
using Image = UnityEngine.UI.Image;

using Text = TMPro.TMP_Text;
using OmniSARTechnologies.Helper;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;
using PlayFab.MultiplayerModels;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

public partial class ControlCenter : MonoBehaviour
{
	private string SignUpLock = string.Empty;
	private string LoginLock = string.Empty;

    //Debug Timers
    private float DeadmanExitTime = -1f;
    private float DeadmanRecycleServerTime = -1f;

    private int BeforePurchaseKlinkBlance = -1;

    private int PaymentTokenFailThreshold = 4;

	/// <summary>
	/// Describes one game server: its connection endpoint (IP and Port), region, build, current
	/// player count and id; instances are collected in AvailableServers.
	/// </summary>
	public class ServerInfo
	{
		public string IP;
		public string region;
		public string buildId;
		public int Port;
		public int Players;
		public string ServerId;
	}
	public static bool ControlCenterAwoke = false;

	private static List<string> AllRegionInfo = null;
	public static List<ServerInfo> AvailableServers = new List<ServerInfo>();
	private static int SummariesReceived = 0;
	private static List<string> SummaryRegions = null;
	private static bool SummaryError = false;

	public static bool ShuttingDown = false;
	static private bool OnTitleDataSuccessCalled = false;
	static private string AddFriendLastValidErrMsg = null;

	static private int StatsCoroutines = 0;

	public static readonly string GuestPlayerPlayfabPrefix = "Guest";

	// Array of dictionaries of the stats in the beginning of the players career
	static Dictionary<string, int>[] PlayersStartingStats = null;

	static private readonly string LastLoggedInStatUpdated = "LastLoggedInStatUpdated";
	static private readonly string LastLoggedInStatUpdatedKey = "Days";

	public void LoadCustomizationForClient()
	{
		LogHandler.LogWarning("LoadCustomizationForClient id: " + CurrentAuthenticationContext?.PlayFabId + " type: " + CurrentAuthenticationContext?.EntityType);
		// Runs only when a player is logged in and no earlier load is pending; otherwise the else
		// branch logs why, showing "In Progress" when GetLoginResult returns null.
		if (IsPlayerLoggedIn && !LoadCustomizationsInProgress)
		{
			// Set before the asynchronous call so that a second call made while this one is
			// pending falls to the else branch; the success and error callbacks both reset it.
			LoadCustomizationsInProgress = true;
			PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest()
			{
				PlayFabId = PlayFabId,	//This doesn't have to be the logged in player but it can't be null.
				ProfileConstraints = new PlayerProfileViewConstraints()
				{
					ShowAvatarUrl = true
				}
			},
			result =>
			{
				LogHandler.LogWarning("Received players profile with customization");
				LoadCustomizationsInProgress = false;
				PlayerProfileModel myProfile = result.PlayerProfile;

				string avatarUrl = myProfile.AvatarUrl;


				// An empty avatar URL leaves PersistentData with its current template and game
				// count.
				if (string.IsNullOrEmpty(avatarUrl))
				{
					LogHandler.LogWarning("Current player Profile is empty");
					return;
				}
                (int totalGames, ShipTemplate template, string DisplayName, PersistentData.PlayerStatus status) avatarData = ImportCustomizationFromAvatarURL( avatarUrl);
                // A null template also skips the game count, so PersistentData is updated all at
                // once or not at all.
                if (avatarData.template == null)
				{
					LogHandler.LogWarning("Current player AvatarData.shipTemplate is null");
					return;
				}
				PersistentData.PlayerTemplate = avatarData.template;
				PersistentData.TotalGamesPlayed = avatarData.totalGames;
			},
			error =>
			{
				LoadCustomizationsInProgress = false;
				LogHandler.LogWarning($" Customizations not loaded!  error: {error} IsPlayerLoggedIn:");
			}
			);
		}
		else
		{
			LogHandler.LogWarning(" Customizations not loaded!  GetLoginResult: " + (GetLoginResult() ?? "In Progress")
							+ " " + "IsPlayerLoggedIn: " + IsPlayerLoggedIn + " " + "LoadCustomizationsInProgress: " + LoadCustomizationsInProgress);
		}
	}


    public void RequestShipTemplateFromPlayfab(string PlayfabId, Action<ShipTemplate> resultCallback,
        Action<string> ErrorCallBack)
    {
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            LogHandler.LogError("RequestShipTemplateFromPlayfab Not logged in ");
            return;
        }

        // The callback receives the object's key/value pairs; a null result or one holding an
        // "error" key is passed to ErrorCallBack with that error text, or "Null error" when no
        // text was found.
        ReadPlayerObjectUsingMasterAccountId("customization", result =>
        {
            string error = null;
            string errorRet = "Null error";
            if (result == null || result.TryGetValue("error",out error))
            {
                if(error != null) errorRet = error;
                LogHandler.LogWarning("RequestShipTemplateFromPlayfab id: " + PlayFabId + " error: " + errorRet);
                ErrorCallBack.Invoke(errorRet);
                return;
            }
            try
            {
                // Six keys are read directly, so a missing one throws and lands in the catch
                // below; only the booster key is optional and falls back to "DefaultBoost".
                ShipTemplate template = new ShipTemplate
                {
                    ShipBulletKey = result["PlayerBulletKey"],
		            ShipExplosionKey = result["PlayerExplosionKey"],
		            ShipIonTrailKey = result["PlayerIonTrailKey"],
		            ShipTypeKey = result["PlayerShipKey"],
		            ShipSkinKey = result["PlayerSkinKey"],
		            ShipThrusterKey = result["PlayerThrustKey"],
                    ShipBoosterKey = result.ContainsKey("PlayerBoostKey") ? result["PlayerBoostKey"] : "DefaultBoost"
                };
                LogHandler.Log("RequestShipTemplateFromPlayfab id: " + PlayFabId + " success: " + template);
                resultCallback.Invoke(template);
                return;
            }
            catch (Exception e)
            {
                LogHandler.LogError($"RequestShipTemplateFromPlayfab id:  {PlayFabId} exception {e}"
                );
                return;
            }
        }, PlayfabId);
    }

    public static void ClashCashServerErrorReturnToMenu(string error)
    {
	    LogHandler.LogWarning($"Returning to menu ClashCashServerErrorReturnToMenu: {error}");
        Matchmaker.SetToWaitingForMenu();
        PersistentData.ErrorMessageForClashForCash = error;

        // When a dummy account is logged in for the match, the real player's session is restored
        // before the menu loads.
        if (IsDummyPlayerLoggedIn)
        {
            instance.LogOutDummyPlayerLogInCurrentPlayer();
        }

        // The return is delayed by 2.5 as passed to UIHandler.ReturnToMenu.
        UIHandler.ReturnToMenu(2.5f);

        return;

    }

    public static string GetBuildVersion()
    {
        // The build version reported is the configured PlayFab build name.
        return GameParameters.PlayFabBuildName;
    }

    public static void ExcuteCloudScriptHelloWorld()
    {
    }
}
