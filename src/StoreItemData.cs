using Assets.Scripts;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One store entry: shows the name, price and icon of a catalog item, previews it on the display
/// ship and buys it; the icon may arrive after setup, so Update keeps retrying.
/// </summary>
public class StoreItemData : MonoBehaviour
{
  //catalog id of item
  public string ItemID;

  //currency type
  public string Currency;

  //price of item
  public uint ItemPrice;  //this is the local price for personal shop

  //name of item
  public string ItemName;

  //url from which to load image
  private string ItemImageURL = null;

  //Item class
  public string ItemClass;

  //reference to name text component
  public TextMeshProUGUI NameText;

  //reference to price text component
  public TextMeshProUGUI PriceText;

  //display image
  public Image ItemImage;

  //set up this item
  private bool SetUpItem;

  //track if we have an image but have not replaced place holder image
  private bool LookForImage; 

  //the highlight to indicate this button has been selected if part at a grid
  public GameObject ButtonHighlight;

  //reference to the store display ship
  private GameObject StoreDisplayShip = null;

  //is this item highlighted
  [HideInInspector]
  public bool Selected = false;

  //has this item been purchased
  [HideInInspector]
  public bool Owned = false;

  private void Awake()
  {
    if(NameText == null)
    {
      LogHandler.LogError("NameText in StoreItemData SetItemDisplay is not set");
      return;
    }
    // The currency code is fixed here, so PurchaseThis always passes this code whatever the
    // catalog says.
    Currency = "KL";
  }

  // Start is called before the first frame update
  private void Start()
  {
    // Looked up by name once; if no object named StoreDisplayShip exists, every preview method
    // silently does nothing.
    StoreDisplayShip = GameObject.Find("StoreDisplayShip");


  }

  // Update is called once per frame
  private void Update()
  {
    //we are doing these checks in the Update instead of the start because this script is being turned off then on again and 
    //we want this to happen each time the item is activated
    if (LookForImage)
    {
      SetImage(); 
    }

    if (gameObject.activeInHierarchy)
    {
      if (PersistentData.IsPlayerAdmin)
      {
        // Admin status can become true after SetItemDisplay ran, so the placeholder text is
        // swapped for the real price here; the hidden icon stays hidden.
        if ( PriceText.text == "Reward Only")
        {
          LogHandler.LogWarning("Player is admin updating reward only items to actual price"); 
          PriceText.text = ItemPrice.ToString(); 
        }
      }
      if (Selected)
      {
        // Checking the current state first avoids calling SetActive every frame.
        if (!ButtonHighlight.activeInHierarchy)
        {
          ButtonHighlight.SetActive(true);
        }
      }
      else
      {
        if (ButtonHighlight.activeInHierarchy)
        {
          ButtonHighlight.SetActive(false);
        }
      }
    }
  }

  /// <summary>
  ///   Delegate that recieves item data and sets up the screen display for this item 
  /// </summary>
  /// <param name="ID">Catalog ID </param>
  /// <param name="Price">Price in klink</param>
  /// <param name="Name">Name</param>
  /// <param name="URL">url of the item image</param>
  /// <param name="Class">Class of item (thruster, skin, explosion etc)</param>
  public void SetItemDisplay(string ID, uint Price, string Name, string URL, string Class)
  {
    //capture url and item name for display
    ItemID = ID;
    // Fields are stored before the NameText check so that SetImage and purchases still have the
    // item data even if the display fails.
    ItemPrice = Price;
    ItemName = Name;
    ItemImageURL = URL;
    ItemClass = Class;

    if(NameText == null)
    {
      LogHandler.LogError("NameText in StoreItemData SetItemDisplay is not set"); 
      return;
    }

    NameText.text = ItemName;
    // Reward items carry a special price value and cannot be bought; admins are exempt and see the
    // number.
    bool rewardPriceItem = (ItemPrice == GameParameters.RewardPrice) && !PersistentData.IsPlayerAdmin;
    PriceText.text = rewardPriceItem ? "Reward Only" : ItemPrice.ToString();


    //if this is a reward item we need to get rid of the KLINK icon that we no longer need
    if (ItemPrice == GameParameters.RewardPrice && !PersistentData.IsPlayerAdmin)
    {
      //disable the KLINK icon in the same parent as the PriceText
      GameObject priceTextGO = PriceText.gameObject;
      // Assumes the price text and the icon named KlinkIcon share a parent; if the icon is
      // missing, the Assert logs and the next line throws.
      var parentTransform = priceTextGO.transform.parent.transform;
      var klinkTransform = parentTransform.Find("KlinkIcon");
      LogHandler.Assert(klinkTransform != null, "Missing KilkIcon"); 
      klinkTransform.gameObject.SetActive(false);

      // now we need to adjust the position of the PriceText to look as if the rewardOnly string starts where the
      // Klink start now that the KlinkIcon is gone.
      priceTextGO.transform.localPosition = new Vector3(0f, priceTextGO.transform.localPosition.y, priceTextGO.transform.localPosition.z);
    }

    //look for the image until it is found
    LookForImage = true; 

    //attempt to set the image now
    SetImage();

    //mark this item setup done 
    SetUpItem = true;
  }

  //set the image from the catalog images or from the AssetLabeler  
  void SetImage()
  {
    // An item with an image URL waits for the store's downloaded catalog image, keyed by item id,
    // and stays in the retry loop until it is present.
    if (!String.IsNullOrEmpty(ItemImageURL))
    {
      LogHandler.Log("SetImage ItemImageURL " + ItemImageURL);

      //load the sprite from the catalog images
      Sprite loadedImage = null; 
      if(StoreHandler.instance.CatalogImages.TryGetValue(ItemID, out loadedImage))
      {
        //success
        ItemImage.sprite = loadedImage;

        //we found it...now stop looking for it 
        LookForImage = false; 
      }
    }
    else
    {
      // Without a URL the icon comes from local labels instead.
      GetImageFromDictionary(); 

    }
  }


  /// <summary>
  /// Purchase this item
  /// </summary>
  public void PurchaseThis()
  {
    // Same reward rule as the display, so a reward item never reaches MakePurchase even if the
    // button is pressed.
    bool rewardPriceItem = (ItemPrice == GameParameters.RewardPrice) && !PersistentData.IsPlayerAdmin;
    if (!rewardPriceItem)
    {
      //this item can be purchased, make the purchase

      StoreHandler.instance.MakePurchase(ItemID, (int)ItemPrice, Currency, this);
    }
  }

  /// <summary>
  /// select this item
  /// </summary>
  public void SelectThis()
  {
    StoreHandler.instance.SetSelectedItem(gameObject);


  }



  //get the image from the AssetLabeler dictionary
  void GetImageFromDictionary()
  {
    Sprite iconSprite = null;
    // Until the dictionaries exist LookForImage stays true and Update retries every frame.
    if (AssetLabeler.instance.DictionariesCreated)
    {
      //get the sprite
      if (ItemClass == "ShipShape")
      {
        //ship shape item 

        if (AssetLabeler.instance.ShipSpriteLabelsDict.TryGetValue(ItemID, out iconSprite))
        {
          ItemImage.sprite = iconSprite;
        }
      }
      else if (ItemClass == "Thruster")
      {
        //thruster

        if (AssetLabeler.instance.ThrustIconLabelsDict.TryGetValue(ItemID, out iconSprite))
        {
          ItemImage.sprite = iconSprite;
        }


      }
      else if (ItemClass == "IonTrail")
      {
        //IonTrail
        if (AssetLabeler.instance.IonTrailIconLabelsDict.TryGetValue(ItemID, out iconSprite))
        {
          ItemImage.sprite = iconSprite;
        }
      }
      else if (ItemClass == "Explosion")
      {
        //Explosion
        if (AssetLabeler.instance.ExplosionIconLabelsDict.TryGetValue(ItemID, out iconSprite))
        {
          ItemImage.sprite = iconSprite;
        }
      }
      else if (ItemClass == "Bullet")
      {
        //Bullet
        if (AssetLabeler.instance.BulletIconLabelsDict.TryGetValue(ItemID, out iconSprite))
        {
          ItemImage.sprite = iconSprite;
        }
      }
      else if (ItemClass == "DualColorSkin" || ItemClass == "Skin")
      {
        //Skin

        if (AssetLabeler.instance.SkinIconLabelsDict.TryGetValue(ItemID, out  iconSprite))
        {
          ItemImage.sprite = iconSprite;
        }
      }

      // Cleared once the dictionaries exist even if no sprite matched, so an unknown class or id
      // keeps the placeholder and stops retrying.
      LookForImage = false;

    }

  }

  /// <summary>
  /// Set the display ship's design to this item's design
  /// </summary>
  public void SetDisplayShipDesign()
  {
    if (StoreDisplayShip != null)
    {
      StoreDisplayShip.GetComponent<StoreDisplayShip>().SetShipDesign(ItemID);
    }
  }

  /// <summary>
  /// Set the display ship's thruster to this item's thruster
  /// </summary>
  public void SetDisplayShipThruster()
  {
    if (StoreDisplayShip != null)
    {
      StoreDisplayShip.GetComponent<StoreDisplayShip>().SetShipThruster(ItemID);
    }
  }

  /// <summary>
  /// Set the display ship's skin to this item's skin
  /// </summary>
  public void SetDisplayShipSkin()
  {
    if (StoreDisplayShip != null)
    {
      StoreDisplayShip.GetComponent<StoreDisplayShip>().SetShipSkin(ItemID);
    }
  }
  /// <summary>
  /// Set the display ship's skin to this item's skin
  /// </summary>
  public void SetDisplayShipDualSkin()
  {
    //make sure we have either a skin or a skin and state item in item id and not just the state item 
    //the design will automatically add the DEFAULT atttribute if only a state is present
    string skinID = PersistentData.PlayerTemplate.ShipTypeKey + ItemID;
    // The id is prefixed with the current ship type key, so the skin previewed matches the
    // player's ship type.
    LogHandler.Log("SetDisplayShipDualSkin " + skinID);
    if (StoreDisplayShip != null)
    {
      StoreDisplayShip.GetComponent<StoreDisplayShip>().SetShipDualColorSkin(skinID);
    }
  }

  /// <summary>
  /// Set the display explosion to this item's explosion
  /// </summary>
  public void SetDisplayExplosion()
  {
    if (StoreDisplayShip != null)
    {
      StoreDisplayShip.GetComponent<StoreDisplayShip>().ToggleExplosion(true);
      StoreDisplayShip.GetComponent<StoreDisplayShip>().SetExplosionAnim(ItemID);

      //play the unique sound for this explosion
      string soundKey = 
        ((!String.IsNullOrEmpty(ItemID) && GameParameters.ShipExplosionSoundMap.ContainsKey(ItemID)) ? 
        GameParameters.ShipExplosionSoundMap[ItemID] : 
        null);
      
      // A null key is passed when the id has no mapping; the null check below covers both that
      // case and a key with no clip.
      AudioClip explosionClip = SoundsLibrary.Instance[soundKey];
      //fall back to the generic sound if we can't get it from the key
      if(explosionClip == null)
      {
        LogHandler.Log("Replacing missing explosion sound key with generic Explosion sound");
        explosionClip = SoundsLibrary.Instance.ShipExplosionSound;
      }

      var audio = StoreHandler.instance.AudioSource;
      // Stopping first restarts the sound when another explosion is previewed quickly.
      if(audio.isPlaying)
      {
        audio.Stop();
      }
      audio.clip = explosionClip;
      audio.Play();
    }
  }

  /// <summary>
  /// Set the display bullet to this item's bullet
  /// </summary>
  public void SetDisplayBullet()
  {
    if (StoreDisplayShip != null)
    {
      StoreDisplayShip.GetComponent<StoreDisplayShip>().ToggleBullet(true);
      StoreDisplayShip.GetComponent<StoreDisplayShip>().SetBulletAnim(ItemID);
    }
  }

  /// <summary>
  /// Set the display ship's ion trail to this item's ion trail
  /// </summary>
  public void SetDisplayIonTrail()
  {
    if (StoreDisplayShip != null)
    {
      StoreDisplayShip.GetComponent<StoreDisplayShip>().ToggleIonTrail(true, ItemImage);
    }
  }

}
