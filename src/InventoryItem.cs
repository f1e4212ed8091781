/*
 * Drives one selectable tile in a customization menu. SetItemData stores the item ID and takes its
 * icon from one of several AssetLabeler sprite dictionaries, chosen by item class. The ButtonPress
 * handlers pass that ID to UIHandler and move the matching selection square onto this tile. Ship
 * tiles also move a shared scene object named ThrustDisplayShipSelect to a vertical offset for
 * that ship, looked up in AssetLabeler.StoreThrusterOffset.
 */
using Assets.Scripts;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour
{
    public string ItemID;
    public Image ItemImage;

    /// <summary>
    /// Local y position given to the thruster display when this ship is pressed. Zero means no
    /// offset has been loaded yet.
    /// </summary>
    public float ThrustDisplayYCoordinate;
    /// <summary>
    /// Cached shared display object. It stays null until a GameObject.Find call succeeds, so Awake,
    /// Start, Update and ButtonPressShip all retry the lookup.
    /// </summary>
    GameObject ThrusterDisplay;

    void Awake()
    {
        // [Thruster display block]
        if (ThrusterDisplay == null)
        {
            ThrusterDisplay = GameObject.Find("ThrustDisplayShipSelect");
        }
    }
    void Start()
    {
        // [Thruster display block]
        if (AssetLabeler.instance.StoreThrusterOffset.ContainsKey(ItemID))
        {
            // If ItemID has no entry here, the offset stays zero and ButtonPressShip repeats the
            // lookup at press time.
            ThrustDisplayYCoordinate = AssetLabeler.instance.StoreThrusterOffset[ItemID];
        }
        if (ThrusterDisplay == null)
        {
            ThrusterDisplay = GameObject.Find("ThrustDisplayShipSelect");
        }
    }

    void Update()
    {
        // [Thruster display block]
        if (ThrusterDisplay == null)
        {
            ThrusterDisplay = GameObject.Find("ThrustDisplayShipSelect");
        }
    }


    /// <summary>
    /// Sets ItemID before choosing the sprite, so the ButtonPress handlers use this ID. For
    /// example, Class "Thruster" with an ID found in ThrustIconLabelsDict gets that sprite. If the
    /// ID is missing, an error is logged and the old sprite stays. An unknown Class changes nothing
    /// but the ID.
    /// </summary>
    public void SetItemData(string ID, string Class)
    {

        ItemID = ID;

        if (Class == "ShipShape")
        {
            if (AssetLabeler.instance.ShipSpriteLabelsDict.ContainsKey(ItemID))
            {
                ItemImage.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[ItemID];
            }
            else
            {
                LogHandler.LogError("Missing ShipSpriteLabelsDict key " + ItemID);
            }
        }
        else if (Class == "Thruster")
        {
            if (AssetLabeler.instance.ThrustIconLabelsDict.ContainsKey(ItemID))
            {
                ItemImage.sprite = AssetLabeler.instance.ThrustIconLabelsDict[ItemID];
            }
            else
            {
                LogHandler.LogError("Missing ThrustIconLabelsDict key " + ItemID);
            }
        }
        else if (Class == "IonTrail")
        {
            if (AssetLabeler.instance.IonTrailIconLabelsDict.ContainsKey(ItemID))
            {
                ItemImage.sprite = AssetLabeler.instance.IonTrailIconLabelsDict[ItemID];
            }
            else
            {
                LogHandler.LogError("Missing IonTrailIconLabelsDict key " + ItemID);
            }
        }
        else if (Class == "Bullet")
        {
            if (AssetLabeler.instance.BulletIconLabelsDict.ContainsKey(ItemID))
            {
                ItemImage.sprite = AssetLabeler.instance.BulletIconLabelsDict[ItemID];
            }
            else
            {
                LogHandler.LogError("Missing BulletIconLabelsDict key " + ItemID);
            }
        }
        else if ((Class == "Skin") || (Class == "DualColorSkin"))
        {
            // Skin and DualColorSkin share one dictionary, and a missing key here leaves the
            // sprite unchanged with no error logged.
            if (AssetLabeler.instance.SkinIconLabelsDict.ContainsKey(ItemID))
            {
                ItemImage.sprite = AssetLabeler.instance.SkinIconLabelsDict[ItemID];
            }
        }
        else if (Class == "Explosion")
        {
            if (AssetLabeler.instance.ExplosionIconLabelsDict.ContainsKey(ItemID))
            {
                ItemImage.sprite = AssetLabeler.instance.ExplosionIconLabelsDict[ItemID];
            }
            else
            {
                LogHandler.LogError("Missing ExplosionIconLabelsDict key " + ItemID);
            }
        }
    }

    public void ButtonPressShip()
    {
        UIHandler.instance.SelectShip(ItemID);
        UIHandler.instance.MoveSpriteSelectionSquare(gameObject);


        // [Thruster display block]
        if (ThrusterDisplay == null)
        {
            ThrusterDisplay = GameObject.Find("ThrustDisplayShipSelect");
        }
        if (ThrusterDisplay != null)
        {
            // A zero offset is treated as not loaded, so the lookup is repeated. A ship whose
            // stored offset really is zero simply reads zero again.
            if (ThrustDisplayYCoordinate == 0 && AssetLabeler.instance.StoreThrusterOffset.ContainsKey(ItemID))
            {
                ThrustDisplayYCoordinate = AssetLabeler.instance.StoreThrusterOffset[ItemID];
            }

            // Only y varies; x and z are set to zero in the parent's space.
            ThrusterDisplay.transform.localPosition = new Vector3(0, ThrustDisplayYCoordinate, 0);
        }
        else
        {
            LogHandler.Log("ThrusterDisplay is null in ButtonPressShip");
        }
    }

    /// <summary>
    /// The remaining handlers share one pattern: pass ItemID to the matching UIHandler select
    /// method, then move that category's selection square onto this tile.
    /// </summary>
    public void ButtonPressThrust()
    {
        UIHandler.instance.SelectThrust(ItemID);
        UIHandler.instance.MoveThrustSelectionSquare(gameObject);
    }
    public void ButtonPressSkin()
    {
        UIHandler.instance.SelectSkin(ItemID);
        UIHandler.instance.MoveColorSelectionSquare(gameObject);
    }
    public void ButtonPressIon()
    {
        UIHandler.instance.SelectIon(ItemID);
        UIHandler.instance.MoveIonSelectionSquare(gameObject);
    }
    public void ButtonPressExplosion()
    {
        UIHandler.instance.SelectExplosion(ItemID);
        UIHandler.instance.MoveExplosionSelectionSquare(gameObject);
    }
    public void ButtonPressBullet()
    {
        UIHandler.instance.SelectBullet(ItemID);
        UIHandler.instance.MoveBulletSelectionSquare(gameObject);
    }
    
}
