using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// The logged-in player's Klink balance and owned items, from the backend's inventory.
/// </summary>
public class InventoryHandler
{
    public static readonly InventoryHandler instance = new InventoryHandler();

    /// <summary>
    /// Owned items keyed by item instance id.
    /// </summary>
    public static Dictionary<string, ItemInstance> AllInventoryItems = new Dictionary<string, ItemInstance>();

    public void GetInventory(bool klinkRefresh)
    {
        LogHandler.Log($"InventoryHandler GetInventory klinkRefresh: {klinkRefresh}");
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result =>
        {
            result.VirtualCurrency.TryGetValue(StoreHandler.CurrencyToUse, out int klinks);
            PersistentData.Klinks = klinks;
            PersistentData.KlinksValid = true;
            AllInventoryItems = result.Inventory.ToDictionary(item => item.ItemInstanceId);
            LogHandler.Log($"GetInventory Klinks: {klinks} items: {AllInventoryItems.Count}");
        }, error =>
        {
            LogHandler.LogError("GetInventory error: " + error.GenerateErrorReport());
        });
    }
}
