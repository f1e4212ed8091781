/*
 * Shows one leaderboard row. SetupItem fills the rank, name and value texts, decodes the avatar
 * URL through ControlCenter into a ship template and clears IconSet. Update then builds the ship
 * icon once, on the first frame after both the id and name are non-empty.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.MultiplayerModels;
using PlayFab.ClientModels;
using TMPro;
using Assets.Scripts;


public class LeaderboardItem : MonoBehaviour
{
    public TMP_Text RankText;
    public TMP_Text NameText;
    public TMP_Text DataText;
    public RawImage myIcon;
    public Image myIconMask;
    public Image myIconShield;

    private string PlayFabId;

    [HideInInspector]
    public ShipTemplate shipTemplate;
    int GamesPlayed;
    /// <summary>
    /// Cleared by SetupItem, so setting up the same row again rebuilds its icon on the next Update.
    /// </summary>
    bool IconSet = false;

    private void Update()
    {
        // The icon waits until SetupItem has supplied a PlayFab id and a non-empty name; IconSet
        // keeps it to a single build per setup.
        if (!string.IsNullOrEmpty(PlayFabId) && !string.IsNullOrEmpty(NameText.text) && !IconSet)
        {
            IconSet = true;
            UIHandler.CreateShipIcon(shipTemplate, myIcon, myIconMask);

        }
        myIconShield.enabled = false;
    }
    public void SetupItem(int Rank, string Name, object Data, string playFabId, string AvatarUrl)
    {
        // Setup the player's leaderboard data
        LogHandler.Log("LeaderboardItem SetupItem. name: " + Name + " AvatarUrl: " + AvatarUrl);

        RankText.text = Rank.ToString();
        NameText.text = Name;
        // Data is any statistic value and is shown through its ToString.
        DataText.text = Data.ToString();

        (GamesPlayed, shipTemplate, _, _) = ControlCenter.instance.ImportCustomizationFromAvatarURL(AvatarUrl);
        PlayFabId = playFabId;
        IconSet = false;


    }
}
