/*
 * Animates a ship skin on whichever Image, RawImage or SpriteRenderer sits on this object, and
 * re-evaluates it on every FixedUpdate. The object's name sets its role (back or front animator,
 * icon, ship display, inventory skin). That role decides where the skin key comes from and which
 * component and frame array are written. In game the key comes from a ship template found through
 * parent components and cached once found; out of game it is read each tick from the nearest
 * inventory, store, leaderboard or player data. Keys containing "Animated" are looked up through
 * AssetLabeler.instance, which must exist by then.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedShipTextureManager : MonoBehaviour
{
    /// <summary>
    /// Key into AssetLabeler.instance.AnimatedShipTextureDict. It is only overwritten when a
    /// non-empty skin key resolves, so on ticks with no key the previous or inspector-set name
    /// keeps animating.
    /// </summary>
    public string AnimatedTextureName;
    [Header("Exposed for Debugging")]
    public int CurrentFrame;
    public int TotalFrameCount;

    /// <summary>
    /// Unscaled fixed time at which the next frame may be shown; starting at 0 lets the first
    /// eligible tick advance.
    /// </summary>
    private float timeNextFrame;
    public AnimatedShipTexture shipAnimatedTexture;

    //Only one of these should be attached
    private ShipTemplate shipTemplate;
    private InventoryItem inventoryItem;
    private Image myImage;
    private RawImage myRawImage;
    private SpriteRenderer mySpriteRenderer;

    /// <summary>
    /// Caches whichever of Image, RawImage and SpriteRenderer are on this object; any may be null,
    /// and later branches pick among them by the name flags.
    /// </summary>
    private void Awake()
    {
        enabled = true;
        timeNextFrame = 0.0f;
        shipTemplate = null;
        myImage = gameObject.GetComponent<Image>();
        myRawImage = gameObject.GetComponent<RawImage>();
        mySpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
    }
    /// <summary>
    /// Resolves the skin key, filters it for back/front animators and toggles their visibility,
    /// then advances a frame when the key names an animated texture. Early returns keep the last
    /// frame shown and retry on the next tick.
    /// </summary>
    private void FixedUpdate()
    {
        string shipSkinKey = null;
        // Roles are substring tests on the object name, so renaming a scene object changes its
        // behaviour; a name matching several roles takes the first matching branch below.
        bool isAnimatedBack = gameObject.name.Contains("AnimatedBack");
        bool isAnimatedFront = gameObject.name.Contains("AnimatedFront");
        bool isIcon = gameObject.name.Contains("Icon");
        bool isShipDisplay = gameObject.name.Contains("ShipDisplay");
        bool isInventorySkin = gameObject.name.Contains("InventorySkin");
       

        if (UIHandler.InGame)
        {
          
            // The template is searched only while unresolved; every path that cannot yet give a
            // usable template leaves it null, so the search repeats next tick.
            if (shipTemplate == null)
            {
                Ship myShip = GetComponentInParent<Ship>();
                int myShipId = -1;
                if (myShip != null)
                {
                    myShipId = myShip.SpaceObjectId;
                    shipTemplate = myShip.myDisplayInfo;
                    // A parent Ship whose display info is unset ends the tick instead of falling
                    // through to the match stats sources.
                    if (myShip.myDisplayInfo == null)
                    {
                        LogHandler.Log(string.Format("Ship {0} not set up yet for {1}", myShipId, this.name));
                        shipTemplate = null;
                        return;
                    }
                }

                MatchStatsItem myMatchStatsItem = GetComponentInParent<MatchStatsItem>();
                if (shipTemplate == null && myMatchStatsItem != null)
                {
                    LogHandler.Log(string.Format("Ship {0} Connected to a MatchStatsItem", myShipId));
                    shipTemplate = myMatchStatsItem.MyShipInfo;
                    if(shipTemplate == null) { 
                        return; }
                }

                if (shipTemplate == null)
                {
                    MatchStatsHandler myMatchStatHandler = GetComponentInParent<MatchStatsHandler>();
                    string parentName = transform.parent.name;
                    string grandParentName = "none";
                    if (transform.parent != null && transform.parent.parent != null)
                    {
                        grandParentName = transform.parent.parent.name;
                    }
                    LogHandler.Log(string.Format("Getting ship {0}  template from {1} child of {2}", myShipId, parentName, grandParentName));
                    // The parent's name selects the side; when it contains neither Victim nor
                    // Killer, the killer template is chosen.
                    bool isVictim = parentName.Contains("Victim");
                    bool isKiller = parentName.Contains("Killer");
                    LogHandler.Assert(myMatchStatHandler != null && (isVictim || isKiller), "Bad matchstathandler hookup parent " + parentName + " grandchild of " + grandParentName + " myMatchStatHandler: " + myMatchStatHandler?.name);
                    shipTemplate = isVictim ? myMatchStatHandler.VictimShipTemplate : myMatchStatHandler.KillerShipTemplate;
                    if (shipTemplate == null || string.IsNullOrEmpty(shipTemplate.ShipSkinKey))
                    {
                        LogHandler.LogWarning(string.Format("Getting ship {0}  template not yet valid for {1} child of {2} grandchild of {3} shipTemplate valid: {4}", myShipId, gameObject.name, parentName, grandParentName, shipTemplate != null));
                        shipTemplate = null;
                    }
                    if (isVictim && shipTemplate != null)
                    {
                        LogHandler.Log(string.Format("Got ship {0}  template from {1} ShipSkinKey: {2}", myShipId, parentName, shipTemplate.ShipSkinKey));
                    }
                }
            }


            shipSkinKey = shipTemplate != null ? shipTemplate.ShipSkinKey : null;
            if (isAnimatedBack || isAnimatedFront)
            {
                //Filter out animations we don't want
                if (shipSkinKey != null)
                {
                    //Pick out the ship animation we want
                    string shipTypeKey = shipTemplate.ShipTypeKey;
                    // The template's skin key only gates this step; the key used is the ship
                    // type's AnimationExtra from AssetLabeler, kept only when it names this
                    // animator's side, e.g. an extra containing "Back" survives on an AnimatedBack
                    // object and becomes null on an AnimatedFront one.
                    shipSkinKey = null;
                    if (!string.IsNullOrEmpty(shipTypeKey) && AssetLabeler.instance.ShipSpriteLabelsExtraDict.ContainsKey(shipTypeKey))
                    {
                        shipSkinKey = AssetLabeler.instance.ShipSpriteLabelsExtraDict[shipTypeKey];
                        if (shipSkinKey != null)
                        {
                            shipSkinKey = ((shipSkinKey.Contains("Back") && isAnimatedBack) || (shipSkinKey.Contains("Front") && isAnimatedFront)) ? shipSkinKey : null;
                        }
                    }
                }
                LogHandler.Assert(myImage != null || mySpriteRenderer != null, string.Format("Missing image component in {0} for backAnimator: {1}  frontAnimator: {2} parent: {3}", gameObject.name, isAnimatedBack, isAnimatedFront, transform.parent.name));
                // Hidden whenever no key survives, so a ship type without an extra for this side
                // shows nothing.
                if (myImage != null)
                {
                    myImage.enabled = !string.IsNullOrEmpty(shipSkinKey);
                }
                if (mySpriteRenderer != null)
                {
                    mySpriteRenderer.enabled = !string.IsNullOrEmpty(shipSkinKey);
                }
            }

        }
        else
        {
            string shipTypeKey = null;
            if (isInventorySkin)
            {
                //InventorySkins
                LogHandler.Assert(!isAnimatedBack && !isAnimatedFront, "Can't have front/back animators on inventory skin");
                if(inventoryItem == null)
                {
                    inventoryItem = GetComponent<InventoryItem>();
                    LogHandler.Assert(inventoryItem != null, "Missing Inventory Item on InventorySkin");
                }
                shipSkinKey = inventoryItem.ItemID;
            }
            else
            {
                //Shop and Leaderboard
                StoreDisplayShip myStoreShip = GetComponentInParent<StoreDisplayShip>();
                StoreItemData myStoreSkin = GetComponentInParent<StoreItemData>();
                LeaderboardItem myLeaderboardItem = GetComponentInParent<LeaderboardItem>();
                // Sources are tried as store ship, then store item, then leaderboard entry, and
                // the first parent present wins; with none, the local player's template is used.
                if (myStoreShip != null)
                {
                    shipSkinKey = myStoreShip.SkinId;
                    shipTypeKey = myStoreShip.ShipType;

                }
                else if (myStoreSkin != null)
                {
                    LogHandler.Assert(!isAnimatedBack && !isAnimatedFront, "Can't have front/back animators on inventory skin");
                    shipSkinKey = myStoreSkin.ItemID;
                }
                else if (myLeaderboardItem != null)
                {
                    // A leaderboard entry without a template leaves both keys null, which hides
                    // back/front animators.
                    if (myLeaderboardItem.shipTemplate != null)
                    {
                        shipSkinKey = myLeaderboardItem.shipTemplate.ShipSkinKey;
                        shipTypeKey = myLeaderboardItem.shipTemplate.ShipTypeKey;
                    }
                }
                else
                {
                    LogHandler.Assert(isShipDisplay || isAnimatedBack || isAnimatedFront, "AnimatedShipTextureManager not attached to known object " + gameObject.name);
                    shipTypeKey = PersistentData.PlayerTemplate.ShipTypeKey;
                    shipSkinKey = PersistentData.PlayerTemplate.ShipSkinKey;
                }
            }
            if (isAnimatedBack || isAnimatedFront)
            {
                //Filter out animations we don't want
                if (!string.IsNullOrEmpty(shipSkinKey))
                {
                    //Pick out the ship animation we want
                    shipSkinKey = null;
                    // Same side filtering as in game, but the type key comes from the source
                    // chosen above; store items and inventory skins supply none.
                    LogHandler.Assert(!string.IsNullOrEmpty(shipTypeKey), "Missing ship type");
                    if (!string.IsNullOrEmpty(shipTypeKey) && AssetLabeler.instance.ShipSpriteLabelsExtraDict.ContainsKey(shipTypeKey))
                    {
                        shipSkinKey = AssetLabeler.instance.ShipSpriteLabelsExtraDict[shipTypeKey];
                        if (shipSkinKey != null)
                        {
                            shipSkinKey = ((shipSkinKey.Contains("Back") && isAnimatedBack) || (shipSkinKey.Contains("Front") && isAnimatedFront)) ? shipSkinKey : null;
                        }
                    }
                    // A sibling named ShipDisplay that is inactive in the hierarchy hides this
                    // animator too; without such a sibling the filtered key stands.
                    Transform parentShipDisplay = transform.parent.Find("ShipDisplay");
                    if (parentShipDisplay != null)
                    {
                        shipSkinKey = parentShipDisplay.gameObject.activeInHierarchy ? shipSkinKey : null;
                    }
                }
                // Only Image is toggled here, so out of game a back/front animator needs an Image
                // component.
                myImage.enabled = !string.IsNullOrEmpty(shipSkinKey);
            }

        }

        // Only keys containing "Animated" name an animated texture; any other non-empty key clears
        // AnimatedTextureName, so the return below skips animation.
        if (!string.IsNullOrEmpty(shipSkinKey))
        {
            AnimatedTextureName = shipSkinKey.Contains("Animated") ? shipSkinKey : null;
        }
        if (string.IsNullOrEmpty(AnimatedTextureName))
        {
            return;
        }

        if (shipAnimatedTexture == null || shipAnimatedTexture.Name != AnimatedTextureName)
        {
            LogHandler.Log("Assigning new animated texture " + AnimatedTextureName);
            if (AssetLabeler.instance.AnimatedShipTextureDict.ContainsKey(AnimatedTextureName))
            {
                shipAnimatedTexture = AssetLabeler.instance.AnimatedShipTextureDict[AnimatedTextureName];
                TotalFrameCount = shipAnimatedTexture.TotalFrameCount;
                LogHandler.Assert(TotalFrameCount != 0, "bad TotalFrameCount");
            }
            else
            {
                LogHandler.LogWarning("AnimatedShipTextureManager Bad key " + AnimatedTextureName + " check that it is added to AllAnimatedShipTextures in AssetLabler.cs in the editor");
                return;
            }
        }
        // Compares against unscaled fixed time, so the frame interval is not stretched by
        // Time.timeScale; DesiredFPS 12 puts the next frame about 0.083 s later. CurrentFrame is
        // not reset when the texture changes, and the modulo pulls it back into range, e.g. 9 on a
        // 12-frame texture becomes (9 + 1) % 8 = 2 on an 8-frame one.
        if (Time.fixedUnscaledTime > timeNextFrame)
        {
            timeNextFrame = Time.fixedUnscaledTime + 1.0f / shipAnimatedTexture.DesiredFPS;
            CurrentFrame = (CurrentFrame + 1) % TotalFrameCount;
            // In game, Icon is tested first, back/front animators prefer a SpriteRenderer over an
            // Image, and any other object gets a per-frame material on its SpriteRenderer.
            if (UIHandler.InGame)
            {
                if (isIcon)
                {
                    myRawImage.texture = shipAnimatedTexture.AllTextures[CurrentFrame];
                }
                else if (isAnimatedBack || isAnimatedFront)
                {
                    if (mySpriteRenderer != null)
                    {
                        mySpriteRenderer.sprite = shipAnimatedTexture.AllSprites[CurrentFrame];
                    }else if (myImage != null)
                    {
                        myImage.sprite = shipAnimatedTexture.AllSprites[CurrentFrame];
                    }
                    else if (myRawImage != null)
                    {
                        LogHandler.Assert(false, "no animators are attached to rawImages " + gameObject.name + " ");
                        myRawImage.texture = shipAnimatedTexture.AllTextures[CurrentFrame];
                    }
                    else
                    {
                        LogHandler.Assert(false, "AnimatorFront or back not connected to proper object " + gameObject.name + " ");
                    }
                }
                else
                {
                    LogHandler.Assert(mySpriteRenderer != null, "no SpriteRenderer attached to " + gameObject.name + " child of " + gameObject.transform.parent.name);
                    if (mySpriteRenderer != null)
                    {
                        mySpriteRenderer.material = shipAnimatedTexture.AllAnimatedMaterials[CurrentFrame];
                    }
                }
            }
            else
            {
                // Out of game the order is ShipDisplay (material on the Image), inventory and item
                // images (icon sprites), back/front animators (sprites), then Icon (RawImage
                // texture).
                if (isShipDisplay)
                {
                    myImage.material = shipAnimatedTexture.AllAnimatedMaterials[CurrentFrame];
                }
                else if (isInventorySkin || gameObject.name.Contains("ItemImage")  || gameObject.name.Contains("MainBodyAnimated"))
                {
                    myImage.sprite = shipAnimatedTexture.AllIconSprites[CurrentFrame];
                }
                else if (isAnimatedBack || isAnimatedFront)
                {
                    myImage.sprite = shipAnimatedTexture.AllSprites[CurrentFrame];
                }
                else if (isIcon)
                {
                    myRawImage.texture = shipAnimatedTexture.AllTextures[CurrentFrame];
                }
                else
                {
                    LogHandler.Assert(false, "AnimatedShipTextureManager " + gameObject.name + " not connected to known object");
                }
            }
        }
    }
}
