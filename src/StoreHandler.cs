/*
 * Runs the in-game store. The catalog comes either from PlayFab through GetCatalog or from the
 * copy cached on ControlCenter. PopulateStore turns each item into an entry under the content
 * field for its class, while the item's icon downloads in the background. Selecting an entry goes
 * through SetSelectedItem, OpenPurchasePopup shows the confirmation, and PreparePurchase hands the
 * item to MakePurchase, which calls PlayFab and updates the UI in callbacks. ResetStore clears the
 * selection, rebuilds the preview through StoreDisplayShip and marks owned entries from the
 * inventory.
 */
using UnityEngine;
using System.Collections;
using PlayFab.ClientModels;
using PlayFab;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

using System;
using static Assets.Scripts.PersistentData;
using Assets.Scripts;

public class StoreHandler : MonoBehaviour
{

    public static StoreHandler instance;

    public const string CurrencyToUse = "KL";
    /// <summary>
    /// Replaced as a whole, either by Start with ControlCenter's cached list or by GetCatalog with
    /// a fresh download. The empty list made in Awake is what tells Start that nothing has been
    /// loaded yet.
    /// </summary>
    [HideInInspector]
    public List<CatalogItem> AllCatalogItems; //List of Catalog Items Pulled from Playfab

    public GameObject StoreEntryShip, StoreEntryThruster, StoreEntrySkin, StoreEntryExplosion, StoreEntryIonTrail,StoreEntryBullet, StoreEntryDualColorSkin;
    public GameObject ShipsContentField, ThrusterContentField, SkinContentField, ExplosionContentField,IonTrailContentField, BulletContentField;
    private GameObject SelectedItem;

    public GameObject DisplayShip;
    /// <summary>
    /// Holds only entries whose prefab carries StoreItemData; CheckOwnedItems walks this list.
    /// </summary>
    private List<GameObject> AllStoreEntries = new List<GameObject>();
    /// <summary>
    /// Filled as icon downloads finish, so it can lack ids for a while after PopulateStore returns.
    /// </summary>
    public Dictionary<string, Sprite> CatalogImages = new Dictionary<string, Sprite>();//All Icons <ItemID, Image>

    public GameObject PurchaseButtonObject;
    public Button ConfirmPurchaseButton;
    public GameObject NotEnoughKlinksBuyMoreButton, NotEnoughKlinksText, ItemOwnedText;
    public TextMeshProUGUI PurchaseResultText;//PurchaseResult

    public GameObject PurchasePopup;
    public TextMeshProUGUI PurchasePopupItem, PurchasePopupPrice;
    public Image PurchasePopupImage;
    public Image PurchasePopupBackgroundFront, PurchasePopupBackgroundBack;
    public Color[] PurchasePopupBackgroundPurple;
    public Color[] PurchasePopupBackgroundGrey;

    public AudioSource AudioSource;

    private bool InGame => UIHandler.InGame;

    void Awake()
    {
        LogHandler.Log("Storehandler Awake");
        instance = this;
        AllCatalogItems = new List<CatalogItem>();
        // The purchase button, owned label and result text start hidden and are shown once an item
        // is selected or bought.
        PurchaseButtonObject.SetActive(false);
        ItemOwnedText.SetActive(false);
        PurchaseResultText.gameObject.SetActive(false);
        AudioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        LogHandler.Log("Storehandler Start");
        // Start populates only when nothing is loaded yet, and it reuses the catalog ControlCenter
        // already holds instead of requesting it again.
        if (AllCatalogItems.Count == 0)
        {
            AllCatalogItems = ControlCenter.instance.CatalogItemsStorage;
            PopulateStore();
        } 
    }
    void Update()
    {

    }

    public void GetCatalog()
    {
        LogHandler.Log("Storehandler GetCatalog");
        var request = new GetCatalogItemsRequest { CatalogVersion = null };    //Null version means default
        PlayFabClientAPI.GetCatalogItems(
            request,
            result => {
                LogHandler.Log("Storehandler GetCatalog got catalog");
                // The new list is cached on ControlCenter so a later Start can build the store
                // from it without another request.
                AllCatalogItems = result.Catalog;
                ControlCenter.instance.CatalogItemsStorage = AllCatalogItems;
                int i = 0;
                foreach (CatalogItem item in AllCatalogItems) {
                    i++;
                    if(item.Bundle != null)
                    {
                        LogHandler.Log($"Found Bundle i {i} id {item.ItemId}");
                    }
                }
                // PopulateStore adds entries without clearing earlier ones, so each call adds a
                // full set.
                PopulateStore();
            },
            error => {
                LogHandler.LogWarning("Unable to retrieve catalog; " + error.GenerateErrorReport());
            }
        );
    }
    /// <summary>
    /// Turns each catalog item into a store entry. The item class picks the prefab and its content
    /// field, and then the item's price in CurrencyToUse, name, image url and class are handed to
    /// the entry's StoreItemData.
    /// </summary>
    private void PopulateStore()
    {
        foreach (CatalogItem entry in AllCatalogItems)
        {
            GameObject newEntry = null;
            if (string.IsNullOrEmpty(entry.ItemClass))
                LogHandler.LogWarning("Invalid StoreEntry.ItemClass IsNullOrEmpty  StoreEntry.ItemId: " + (entry?.ItemId ?? "null") + ", StoreEntry.DisplayName: "+ (entry?.DisplayName ?? "null"));
            else
            {
                if (entry.ItemClass == "Bundle")
                    continue;
                if (entry.ItemClass == "ShipShape")
                {
                    // Instantiating at the origin and parenting with worldPositionStays false
                    // leaves the entry at its parent's local origin with its prefab scale.
                    newEntry = Instantiate(StoreEntryShip, Vector3.zero, Quaternion.identity);
                    newEntry.transform.SetParent(ShipsContentField.transform, false);
                }
                else if (entry.ItemClass == "Thruster")
                {
                    newEntry = Instantiate(StoreEntryThruster, Vector3.zero, Quaternion.identity);
                    newEntry.transform.SetParent(ThrusterContentField.transform, false);
                }
                else if (entry.ItemClass == "Skin")
                {
                    newEntry = Instantiate(StoreEntrySkin, Vector3.zero, Quaternion.identity);
                    newEntry.transform.SetParent(SkinContentField.transform, false);
                }
                else if (entry.ItemClass == "Explosion")
                {
                    newEntry = Instantiate(StoreEntryExplosion, Vector3.zero, Quaternion.identity);
                    newEntry.transform.SetParent(ExplosionContentField.transform, false);
                }
                else if (entry.ItemClass == "IonTrail")
                {
                    newEntry = Instantiate(StoreEntryIonTrail, Vector3.zero, Quaternion.identity);
                    newEntry.transform.SetParent(IonTrailContentField.transform, false);
                }
                else if (entry.ItemClass == "Bullet")
                {
                    newEntry = Instantiate(StoreEntryBullet, Vector3.zero, Quaternion.identity);
                    newEntry.transform.SetParent(BulletContentField.transform, false);
                }
                else if (entry.ItemClass == "DualColorSkin" && GameParameters.ShipUseDualColors)
				{
                    newEntry = Instantiate(StoreEntryDualColorSkin, Vector3.zero, Quaternion.identity);
                    newEntry.transform.SetParent(SkinContentField.transform, false);
                }
                // An item with no id, or with no price in CurrencyToUse, is logged and gets no
                // icon or data, which leaves any instantiated entry blank and out of
                // AllStoreEntries. These checks run even when newEntry is null, so an item of an
                // unlisted class still starts an icon download.
                string itemID = entry.ItemId;
                if (string.IsNullOrEmpty(itemID))
                    LogHandler.LogWarning("Invalid StoreEntry.ItemId IsNullOrEmpty for " + entry.ItemClass);
                else if (entry.VirtualCurrencyPrices.ContainsKey(CurrencyToUse) == false)
                    LogHandler.LogError("Store doesn't contain key for currency KL for " + entry.DisplayName);
                else
                {
                    uint itemPrice = entry.VirtualCurrencyPrices[CurrencyToUse];
                    string itemName = entry.DisplayName;
                    string itemImageUrl = entry.ItemImageUrl;

                    if (string.IsNullOrEmpty(itemImageUrl) == false)
                    {
                        StartCoroutine(DownloadImage(itemImageUrl, itemID));
                    }
                    string itemClass = entry.ItemClass;

                    if (newEntry != null)
                    {
                        // StoreItemData is searched for on the entry root and its children.
                        // Entries without it stay in the scene but are not tracked.
                        if (newEntry.GetComponentInChildren<StoreItemData>() != null)
                        {
                            newEntry.GetComponentInChildren<StoreItemData>().SetItemDisplay(itemID, itemPrice, itemName, itemImageUrl, itemClass);
                            AllStoreEntries.Add(newEntry);
                        }
                        else
                        	LogHandler.LogError("PopulateStore Missing Store Item Data");
                    }
                }
            }
        }
    }
    /// <summary>
    /// The item id becomes the key in CatalogImages.
    /// </summary>
    private IEnumerator DownloadImage(string MediaUrl, string itemId) 
    {
        using UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl); 
        // The request is disposed by its using declaration when the coroutine ends, on both the
        // success and the failure path.
        yield return request.SendWebRequest();
        if (request.result != UnityWebRequest.Result.Success)
            LogHandler.LogWarning("DownloadImage Index: " + itemId + " url: " + MediaUrl + "\n" + "error: " + request.error + " Extended error: " + request.downloadHandler.text
                + "\nrequest.result: " + request.result + " ");
        else
        {
            Texture2D texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
            // The sprite covers the whole texture, with a centred pivot and 100 pixels per unit.
            Sprite iconSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
            // Dictionary.Add throws if the id is already present, for instance when PopulateStore
            // runs twice over the same catalog.
            CatalogImages.Add(itemId, iconSprite);
        }
    }
    /// <summary>
    /// Price and currency are sent exactly as given. The results arrive later in the callbacks,
    /// after PreparePurchase has already closed the popup and dimmed the entry.
    /// </summary>
    public void MakePurchase(string ThisItemID, int ThisItemPrice, string ThisItemCurrency, StoreItemData itemScript)
    {
        // Any currency other than CurrencyToUse is refused before a request is made.
        if (ThisItemCurrency != CurrencyToUse)
        {
            LogHandler.LogError("MakePurchase not using klinks " + (ThisItemCurrency ?? "null"));
            return;
        }
        if (ControlCenter.IsPlayerLoggedIn)
        {
            {
                PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest()
                {
                    ItemId = ThisItemID,
                    Price = ThisItemPrice,
                    VirtualCurrency = ThisItemCurrency,
                }, result => {
                    PurchaseResultText.gameObject.SetActive(true);
                    PurchaseResultText.GetComponent<TextMeshProUGUI>().text = "Purchase Successful!";
                    itemScript.Owned = true;                                    // confirmed it is available for your account
                    PurchaseButtonObject.SetActive(false);
                    ControlCenter.instance.UpdateKlinkBalance();

                }, error => {
                    LogHandler.LogWarning("purchase failed" + error.GenerateErrorReport());
                    PurchaseResultText.gameObject.SetActive(true);
                    PurchaseResultText.GetComponent<TextMeshProUGUI>().text = "Purchase Failed:\n" + error.GenerateErrorReport();
                    // On failure the button is hidden as well, so the player must select the item
                    // again to retry.
                    PurchaseButtonObject.SetActive(false);
                }
                );
            }
        }
        else
        {
            // A logged-out player is sent to the login page, and nothing is bought.
            NavbarHandler.instance.OpenLoginPage();
        }
    }
    /// <summary>
    /// Marks one entry as selected and sets the purchase controls from its StoreItemData. That
    /// component is read from the passed object itself, not from its children.
    /// </summary>
    public void SetSelectedItem(GameObject Item)
    {
        // The previous selection is cleared first, so only one entry is Selected at a time.
        if (SelectedItem != null)
        {
            SelectedItem.GetComponent<StoreItemData>().Selected = false;
        }
        SelectedItem = Item;
        StoreItemData sid = SelectedItem.GetComponent<StoreItemData>();
        sid.Selected = true;
        if (!sid.Owned)
        {
            // An unowned item shows the buy button unless its price equals
            // GameParameters.RewardPrice; admins see the button regardless. A non-admin who
            // selects such an item sees neither the button nor the owned label.
            PurchaseButtonObject.SetActive(sid.ItemPrice != GameParameters.RewardPrice || PersistentData.IsPlayerAdmin);
            ItemOwnedText.SetActive(false);
        }
        else
        {
            ItemOwnedText.SetActive(true);
            PurchaseButtonObject.SetActive(false);
        }
        PurchaseResultText.gameObject.SetActive(false);

    }
    /// <summary>
    /// The popup's confirm step. It starts the purchase for the selected item, closes the popup and
    /// dims the entry at once, without waiting for the result.
    /// </summary>
    public void PreparePurchase()
    {
        if (SelectedItem != null)
        {
            StoreItemData sid = SelectedItem.GetComponent<StoreItemData>();
            MakePurchase(sid.ItemID,(int)sid.ItemPrice,sid.Currency ,sid);
            ClosePurchase();
            // The selected object's parent moves to the end of its siblings, which is where
            // CheckOwnedItems puts owned entries.
            SelectedItem.transform.parent.transform.SetAsLastSibling();
            Image[] getimages = SelectedItem.transform.GetComponentsInChildren<Image>();
            foreach(Image i in getimages)
            {
                // Only alpha changes, to 0.4; CheckOwnedItems dims owned items the same way.
                i.color = new Color(i.color.r, i.color.g, i.color.b, 0.4f);
            }
        }
    }
    /// <summary>
    /// Fills and shows the confirmation popup for the selected item. Logged-out players are sent to
    /// login instead, and nothing happens when no item is selected.
    /// </summary>
    public void OpenPurchasePopup()
    {
        if (ControlCenter.IsPlayerLoggedIn) {
            if (SelectedItem != null)
            {
                StoreItemData sid = SelectedItem.GetComponent<StoreItemData>();
                // Ship shapes use the hull sprite on the purple background, and the other listed
                // classes use their own icon sets on grey. An unlisted class keeps whatever
                // sprite, rotation and colours the popup last had.
                if (sid.ItemClass == "ShipShape")
                {
                    PurchasePopupImage.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[sid.ItemID];
                    PurchasePopupImage.gameObject.transform.eulerAngles = Vector3.zero;
                    // Index 0 of each colour array colours the back image and index 1 the front,
                    // so both arrays need at least two entries.
                    PurchasePopupBackgroundBack.color = PurchasePopupBackgroundPurple[0];
                    PurchasePopupBackgroundFront.color = PurchasePopupBackgroundPurple[1];
                }
                else if (sid.ItemClass == "Skin" || sid.ItemClass == "DualColorSkin") 
                {
                    LogHandler.Assert(AssetLabeler.instance.SkinIconLabelsDict.ContainsKey(sid.ItemID), "OpenPurchasePopup missing key for " + sid.ItemID + ", was skin assigned in editor for All Skin Icons?");
                    PurchasePopupImage.sprite = AssetLabeler.instance.SkinIconLabelsDict[sid.ItemID];
                    PurchasePopupImage.gameObject.transform.eulerAngles = Vector3.zero;
                    PurchasePopupBackgroundBack.color = PurchasePopupBackgroundGrey[0];
                    PurchasePopupBackgroundFront.color = PurchasePopupBackgroundGrey[1];
                }
                else if (sid.ItemClass == "Thruster")
                {
                    PurchasePopupImage.sprite = AssetLabeler.instance.ThrustIconLabelsDict[sid.ItemID];
                    // Thruster and ion-trail icons are turned 180 degrees about z. The other
                    // classes reset the rotation to zero because the same image is reused between
                    // openings.
                    PurchasePopupImage.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                    PurchasePopupBackgroundBack.color = PurchasePopupBackgroundGrey[0];
                    PurchasePopupBackgroundFront.color = PurchasePopupBackgroundGrey[1];
                }
                else if (sid.ItemClass == "Explosion")
                {
                    PurchasePopupImage.sprite = AssetLabeler.instance.ExplosionIconLabelsDict[sid.ItemID];
                    PurchasePopupImage.gameObject.transform.eulerAngles = Vector3.zero;
                    PurchasePopupBackgroundBack.color = PurchasePopupBackgroundGrey[0];
                    PurchasePopupBackgroundFront.color = PurchasePopupBackgroundGrey[1];
                }
                else if (sid.ItemClass == "Bullet")
                {
                    PurchasePopupImage.sprite = AssetLabeler.instance.BulletIconLabelsDict[sid.ItemID];
                    PurchasePopupImage.gameObject.transform.eulerAngles = Vector3.zero;
                    PurchasePopupBackgroundBack.color = PurchasePopupBackgroundGrey[0];
                    PurchasePopupBackgroundFront.color = PurchasePopupBackgroundGrey[1];
                }
                else if (sid.ItemClass == "IonTrail")
                {
                    PurchasePopupImage.sprite = AssetLabeler.instance.IonTrailIconLabelsDict[sid.ItemID];
                    PurchasePopupImage.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                    PurchasePopupBackgroundBack.color = PurchasePopupBackgroundGrey[0];
                    PurchasePopupBackgroundFront.color = PurchasePopupBackgroundGrey[1];
                }
                PurchasePopupItem.text = sid.ItemName;
                PurchasePopupPrice.text = sid.ItemPrice.ToString();
                PurchasePopup.SetActive(true);

                // With 50 Klinks and a price of 80, the confirm button is disabled and the
                // buy-more prompt is shown; with 80 or more, the button is enabled.
                if(PersistentData.Klinks < sid.ItemPrice)
                {
                    ConfirmPurchaseButton.animator.SetTrigger("Disabled");
                    ConfirmPurchaseButton.interactable = false;
                    NotEnoughKlinksBuyMoreButton.SetActive(true);
                    NotEnoughKlinksText.SetActive(true);
                }
                else
                {
                    // The Disabled trigger is reset before Normal is set, so one left pending from
                    // an earlier low-balance opening does not fire afterwards.
                    ConfirmPurchaseButton.animator.ResetTrigger("Disabled");
                    ConfirmPurchaseButton.animator.SetTrigger("Normal");
                    ConfirmPurchaseButton.interactable = true;
                    NotEnoughKlinksBuyMoreButton.SetActive(false);
                    NotEnoughKlinksText.SetActive(false);
                }
            }
        }
        else
        {
            NavbarHandler.instance.OpenLoginPage();
        }
    }
    public void ClosePurchase()
    {
        PurchasePopup.SetActive(false);
    }
    /// <summary>
    /// Returns the store to its unselected state and rebuilds the preview ship from PlayerTemplate.
    /// Owned flags are refreshed only when the player is logged in.
    /// </summary>
    public void ResetStore()
    {
        DisplayShip.GetComponent<StoreDisplayShip>().ResetShip();
        if (SelectedItem != null)
        {
            SelectedItem.GetComponent<StoreItemData>().Selected = false;
        }
        SelectedItem = null;
        PurchaseButtonObject.SetActive(false);
        ItemOwnedText.SetActive(false);
        PurchaseResultText.gameObject.SetActive(false);
        if (ControlCenter.IsPlayerLoggedIn)
        {
            CheckOwnedItems();
        }
    }
    /// <summary>
    /// Marks each tracked entry whose item id appears in InventoryHandler.AllInventoryItems as
    /// owned, moves it to the end of its parent and dims its images. Each entry scans the inventory
    /// until its first match, and no entry is set back to unowned here. With entries A, B and C
    /// where only A is owned, the order becomes B, C, A.
    /// </summary>
    private void CheckOwnedItems()
    {
        foreach (GameObject i in AllStoreEntries)
        {
            StoreItemData sid = i.GetComponentInChildren<StoreItemData>();
            foreach (KeyValuePair<string, ItemInstance> value in InventoryHandler.AllInventoryItems)
            {
                if (value.Value.ItemId == sid.ItemID)
                {
                    sid.Owned = true;
                    i.transform.SetAsLastSibling();
                    Image[] getimages = i.transform.GetComponentsInChildren<Image>();
                    foreach (Image im in getimages)
                    {
                        im.color = new Color(im.color.r, im.color.g, im.color.b, 0.4f);
                    }
                    break;
                }
            }
        }
    }
}
