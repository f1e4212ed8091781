/*
 * Shows one friend as a row in a friends list: name, lifetime kills and wins, status, ship icon, a
 * Steam marker and optional join and remove buttons. SetupItem fills the row from the friend's
 * profile. Its false return tells the caller to throw the row away, either because there is no
 * profile or because the friend's online state does not match the list being built. Update builds
 * the ship icon on a later frame, once SetupItem has stored the id and name. The join and remove
 * handlers act on the id and server info that SetupItem saved.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using PlayFab.ClientModels;

using Assets.Scripts;
using UnityEngine.UI;
using PlayFab;
using System.Linq;

public class FriendsListItem : MonoBehaviour
{


    // public fields are assigned in the inspector.
    public TMP_Text NameText;
    public RawImage myIcon;
    public Image myIconMask;

    public TMP_Text StatusText;
    public TMP_Text StatisticsText;

    public GameObject JoinButton;
    public GameObject RemoveButton;
    public RawImage mySteamIcon;
    public Image mySteamIconMask;

    /// <summary>
    /// True only when the friend has Steam info with a non-empty SteamId; it controls whether the
    /// Steam icon mask is shown.
    /// </summary>
    bool SteamFriend;
    ShipTemplate shipTemplate;

    /// <summary>
    /// Ensures CreateShipIcon runs at most once per row, even though Update keeps running every
    /// frame.
    /// </summary>
    private bool IconSet;

    private string PlayFabId;
    private string ServerInfo;
    /// <summary>
    /// Taken from the avatar data, then forced to Offline when the last login is stale; decides
    /// which list keeps the row and whether joining is offered.
    /// </summary>
    private PersistentData.PlayerStatus PlayerStatus;

    // Stat names used to schmear strings
    private static String KeyLifeTimeWins;
    private static String KeyLifeTimeKills;

    /// <summary>
    /// Awake assures JoinButton is not null
    /// </summary>
    private void Awake( )
    {
        LogHandler.Assert(JoinButton != null, "Missing join button");

        // The join button stays hidden unless SetupItem finds a server to join for a friend in
        // RespawnMode.
        JoinButton.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // PlayFabId and the name are only set by SetupItem, so this waits until setup has run
        // before drawing the icon from the stored shipTemplate.
        if (!String.IsNullOrEmpty(PlayFabId) && !System.String.IsNullOrEmpty(NameText.text) && IconSet == false)
        {
            LogHandler.Log("Setting up icon for Friends List");
            IconSet = true;
            UIHandler.CreateShipIcon(shipTemplate, myIcon, myIconMask);
        }
    }

    /// <summary>
    /// Called in the game object that has button which toggles removing link to server, deleting user from friend list
    /// </summary>
    public void ElipseHandler()
    {
        LogHandler.Log("ElipseHandler()");
        // Toggles the remove button, so the ellipsis opens and closes it.
        if (RemoveButton.activeSelf)
        {
            RemoveButton.SetActive(false);
        }
        else
        {
            RemoveButton.SetActive(true);
        }
    }

    public void OnJoinButton()
    {
        LogHandler.Assert(!String.IsNullOrEmpty(ServerInfo), "ServerInfo wasn't set properly");

        // The assert and check below read PersistentData.ServerIP after this assignment, so the
        // join goes ahead only if a non-empty ServerIP results.
        PersistentData.IpHexString = ServerInfo;


        LogHandler.Assert(!String.IsNullOrEmpty(PersistentData.ServerIP), "ServerIP wasn't set properly");
        if (!String.IsNullOrEmpty(PersistentData.ServerIP))
        {
            // Flags are set before JoinGameNow is called.
            Matchmaker.ForceServerSelectedTrue = true;
            PersistentData.ValidClashCashCode = false;
            PersistentData.SpectateOnlyFlag = false;

            UIHandler.instance.JoinGameNow();
        }
        else
        {
            LogHandler.LogError("FriendsListItem OnJoinButton Aborted ");
        }
    }

    /// <summary>
    /// Removes the friend and deletes this gamebject from list.
    /// </summary>
    public void OnRemoveFriend()
    {
        ControlCenter.instance.RemoveFriend(PlayFabId, result =>
       
        // Success handler
        {
            // An empty or null result means the removal succeeded; any other string is the error
            // text shown in the menu error.
            if (String.IsNullOrEmpty(result))
            {
                LogHandler.Log( "Remove friend worked for " + PlayFabId + ", deleting this game object from lst");
                // Destroys the whole row, so it leaves the list without a refresh.
                Destroy(transform.gameObject);
            }
            else
            {
                PersistentData.ErrorMessageForMenu = result;
                UIHandler.instance.ActivateMenuError();
                LogHandler.LogWarning("Remove friend failed for " + PlayFabId +  ", error: " + result + " " );
            }
        });
    }

    public bool SetupItem(String playFabid, UserSteamInfo userSteamInfo, PlayerProfileModel playerProfile, bool OnLineHandler)
    {
        // Story should be good by the time it gets here
        string avatarUrl = string.Empty;
        DateTime? LastLogin = null ;

         // Without a profile there is no name, avatar or login time, so the row is rejected and
         // the caller destroys it.
         if (playerProfile == null)
        {
            
            LogHandler.LogError("Unable to get player profile " + playFabid);
            return false;
        }
        
        avatarUrl = playerProfile.AvatarUrl;
        LastLogin = playerProfile.LastLogin;


        // Stats
        int LifeTimeWinsVersionSave = -1;
        int LifeTimeWinsValue = 0;
        int LifeTimeKillsVersionSave = -1;
        int LifeTimeKillsValue = 0;
        // The stat names are static, so they are looked up on the first SetupItem and shared by
        // every row; only the wins key is tested because both keys are set together.
        if(String.IsNullOrEmpty(KeyLifeTimeWins))
        {
            KeyLifeTimeWins = StatisticHandler.GetStatName(StatisticHandler.StatisticEnums.LifeTimeWins);
            KeyLifeTimeKills = StatisticHandler.GetStatName(StatisticHandler.StatisticEnums.LifetTimeKills);
        }
        // Keeps the value with the highest Version for each stat. For example, wins at version 0 =
        // 5 and version 2 = 9 give 9. Starting from -1 lets version 0 count. A stat that is
        // missing shows 0.
        foreach (var eachStat in playerProfile.Statistics)
        {
            if(eachStat.Name == KeyLifeTimeWins)
            {
                if(eachStat.Version > LifeTimeWinsVersionSave)
                {
                    LifeTimeWinsVersionSave = eachStat.Version;
                    LifeTimeWinsValue = eachStat.Value;
                }
            }
            if (eachStat.Name == KeyLifeTimeKills)
            {
                if (eachStat.Version > LifeTimeKillsVersionSave)
                {
                    LifeTimeKillsVersionSave = eachStat.Version;
                    LifeTimeKillsValue = eachStat.Value;
                }
            }
        }
        StatisticsText.text = String.Format( "<color=red>Kills: {0} <color=green>Wins: {1}", LifeTimeKillsValue, LifeTimeWinsValue);

        NameText.text = playerProfile.DisplayName;
        PlayFabId = playFabid;
        
        SteamFriend = (userSteamInfo != null  && string.IsNullOrEmpty(userSteamInfo.SteamId) == false);
        mySteamIconMask.transform.gameObject.SetActive(SteamFriend);



        // The avatar URL carries the ship customization, the host information used for joining,
        // and the player status.
        var avatarData = ControlCenter.instance.ImportCustomizationFromAvatarURL(avatarUrl);

            shipTemplate = avatarData.Item2;
        ServerInfo = avatarData.HostInformation;
        PlayerStatus = avatarData.Item4;

        LogHandler.Log(String.Format( "Setup friends item PlayFabId: {0} SteamFriend: {1} ServerInfo: {2} PlayerStatus: {3} lastLogin: {4} shipTemplate: {5}", PlayFabId, SteamFriend, ServerInfo, PlayerStatus, LastLogin?.ToString() ?? "null", shipTemplate ));

        // compute time since last login and indicate dead
        {
            // A missing last login becomes DateTime.MinValue, so it is always stale and the friend
            // is shown as Offline.
            DateTime lastLogged = LastLogin ?? DateTime.MinValue;

            DateTime now = WebUtils.GetCurrentUniversalTime();
            DateTime staleTime = lastLogged.AddSeconds(GameParameters.cTimeUntilFriendsLoginStale);
            LogHandler.Log(String.Format("SetupItem Name: {0} lastLogged: {1} now: {2} staleTime: {3} cTimeUntilFriendsLoginStale: {4}" ,
                playerProfile.DisplayName, lastLogged , now , staleTime,GameParameters.cTimeUntilFriendsLoginStale) );
            // For example, with cTimeUntilFriendsLoginStale at 600 seconds, a last login 20
            // minutes ago gives a staleTime 10 minutes in the past, so the status becomes Offline.
            if (staleTime < now)
            {
                LogHandler.Log(String.Format("Stale login {0} now: {1} so setting to offline", LastLogin, DateTime.UtcNow)); ;
            
                PlayerStatus = PersistentData.PlayerStatus.Offline;
            }

            StatusText.text = PlayerStatus.ToString();
            // An online list rejects Offline friends and an offline list rejects all others, so
            // each friend appears in only one of the two lists.
            if ((OnLineHandler && PlayerStatus == PersistentData.PlayerStatus.Offline) || (OnLineHandler == false && PlayerStatus != PersistentData.PlayerStatus.Offline))
            {
                LogHandler.Log((String.Format("friends item wrong type. OnLineHandler: {0} ", OnLineHandler)));
                return false;
            }
            else
            {
                // Joining needs both a server to connect to and a friend in RespawnMode.
                if (!String.IsNullOrEmpty(ServerInfo) && PlayerStatus == PersistentData.PlayerStatus.RespawnMode)
                {
                    LogHandler.Log("Activating join button for " + NameText.text);
                    JoinButton.SetActive(true);
                }

                return true;
            }
        }
    }

}
