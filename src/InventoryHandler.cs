using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The logged-in player's Klink balance and owned items, from the backend's inventory, and the owned items' buttons
/// in the loadout.
/// </summary>
public class InventoryHandler
{
    public static readonly InventoryHandler instance = new InventoryHandler();

    /// <summary>
    /// Owned items keyed by item instance id.
    /// </summary>
    public static Dictionary<string, ItemInstance> AllInventoryItems = new Dictionary<string, ItemInstance>();

    List<GameObject> LoadoutItems = new List<GameObject>();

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
            if (UIHandler.instance != null && !UIHandler.InGame)
            {
                PutLoadoutItems(result.Inventory);
            }
        }, error =>
        {
            LogHandler.LogError("GetInventory error: " + error.GenerateErrorReport());
        });
    }

    /// <summary>
    /// Replaces the owned items' buttons: one per item, under the loadout list named after its class.
    /// </summary>
    void PutLoadoutItems(List<ItemInstance> inventory)
    {
        foreach (GameObject item in LoadoutItems)
        {
            Object.Destroy(item);
        }
        LoadoutItems.Clear();
        foreach (ItemInstance owned in inventory)
        {
            Transform list = UIHandler.instance.CustomizationPanel.transform.Find(owned.ItemClass);
            GameObject item = Object.Instantiate(UIHandler.instance.InventoryItemPrefab, list);
            item.GetComponent<InventoryItem>().SetItemData(owned.ItemId, owned.ItemClass);
            LoadoutItems.Add(item);
        }
    }
}
