/*
 * Fills one friends list, online or offline depending on OnLineHandler, with a FriendsListItem row
 * for each friend. It requests the list when enabled and again on a timer in Update. Each result
 * clears the parent's children and makes a new row for every friend, and rows whose SetupItem
 * returns false are destroyed. FriendsCount and FriendsListOpenCount are static, so they are
 * shared by every handler instance.
 */
using System;
using UnityEngine;

using PlayFab.ClientModels;

using Assets.Scripts;
using PlayFab;


public class FriendsSetsHandler : MonoBehaviour
{
    public bool OnLineHandler;
    public GameObject FriendsListParentGameObject;
    public GameObject FriendsItemObjectPrefab;
    static public int FriendsCount;

    ShipTemplate ShipTemplate;




    // Start is called before the first frame update
    void Start()
    {
    }



    /// <summary>
    /// Starts at 0, so the first Update requests the list right away; after that, requests come
    /// every cTimeUntilFriendsRefreshed seconds.
    /// </summary>
    float TimeToRefreshList;

    /// <summary>
    /// Static, so it counts openings across all handler instances; the reopened event fires only on
    /// the second opening, never later.
    /// </summary>
    static int FriendsListOpenCount;
    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the refresh going while the game's time scale is paused or slowed.
        if (Time.unscaledTime >= TimeToRefreshList)
        {
            LogHandler.Log("refresh friends list");

            TimeToRefreshList = Time.unscaledTime + GameParameters.cTimeUntilFriendsRefreshed;

            ControlCenter.instance.GetFriendsList(result =>
            // Success
            { UpdateFriendsListFromResult(result); },

            // Failure
            error =>
            {
                string errorReport = error.GenerateErrorReport();
                LogHandler.LogError("GetFriendsList  error " + errorReport);

                // Server is busy, so wait a little
                TimeToRefreshList = Time.unscaledTime + 0.5f; 
            });

        }
    }

    /// <summary>
    /// Loads the friends list.
    /// </summary>
    private void OnEnable()
    {
        LogHandler.LogWarning("FriendsSetsHandler OnEnable");
        // The list requests below need a logged-in player.
        LogHandler.Assert(ControlCenter.IsPlayerLoggedIn, " Player not logged in");

        ControlCenter.instance.PostCustomTitleEvent("friendslist_opened", "PlayerId", ControlCenter.CurrentPlayerPlayfabId());
        if ( ++FriendsListOpenCount == 2)
        {
            ControlCenter.instance.PostCustomTitleEvent("friendslist_reopened", "PlayerId", ControlCenter.CurrentPlayerPlayfabId());
        }

        ControlCenter.instance.GetFriendsList(result =>
        // Success
        { UpdateFriendsListFromResult(result); },

        // Failure
        error =>
        {
            string errorReport = error.GenerateErrorReport();
            LogHandler.LogError("GetFriendsList  error " + errorReport);
        });



    }

    /// <summary>
    /// Updates the friends list from result.
    /// </summary>
    public void UpdateFriendsListFromResult(GetFriendsListResult getFriendsListResult)
    {
        LogHandler.Assert(FriendsListParentGameObject != null, "Missing Friends list Parent Object");

        // Counts every friend in the result, including rows that are later destroyed for belonging
        // to the other list.
        FriendsCount = getFriendsListResult.Friends.Count;
        LogHandler.LogWarning(String.Format("UpdateFriendsListFromResult count: {0}", FriendsCount));
        // Destroy existing friends
        foreach (Transform child in FriendsListParentGameObject.transform)
        {
            // Unity defers Destroy to the end of the frame, so it is safe to loop over the
            // children while destroying them.
            Destroy(child.gameObject);
        }

        // Create new friends
        foreach (FriendInfo friend in getFriendsListResult.Friends)
        {
            LogHandler.Log("Friend Name: " +
                (friend.Profile?.DisplayName?.ToString() ?? "nul") +
                " SteamId: " +
                (friend.SteamInfo?.SteamId?.ToString() ?? "nul")  +
                " LinkedAccounts: " +
                (friend.Profile?.LinkedAccounts?.Count.ToString() ?? "nul") +
                " LastLogin: " +
                (friend.Profile?.LastLogin?.ToString()  ?? "nul") +
                " FriendPlayFabId: " +
                friend.FriendPlayFabId + " Tags.Count: " +
                (friend.Profile?.Tags?.Count.ToString() ?? "nul") +
                " "
                );

            var newFriendsListItem = Instantiate(FriendsItemObjectPrefab, FriendsListParentGameObject.transform);

            // Setup of the friends item returns false when item is a friend to avoid.
            if (!newFriendsListItem.GetComponent<FriendsListItem>().SetupItem(friend.FriendPlayFabId, friend.SteamInfo, friend.Profile, OnLineHandler))
            {
                LogHandler.Log("Friend destroying invalid entry for " + friend.FriendPlayFabId + " named: " + (friend.Profile?.DisplayName?.ToString() ?? "nul"));
                Destroy(newFriendsListItem);
            }
        }
    }
}
