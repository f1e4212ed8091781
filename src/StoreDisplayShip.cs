/*
 * Drives the store's preview ship, which has a hull sprite with its own skin material, a thruster
 * animator, and separate explosion, bullet and ion-trail displays. Start calls ResetShip.
 * ResetShip fills any empty ship type or skin key in PlayerTemplate with a random entry from
 * UIHandler's selection arrays, then builds the preview from those keys. As the player browses,
 * the Set methods swap one part at a time and the Toggle methods choose which display is visible.
 * Each skin change makes a fresh material copy and destroys the copy held in SkinMaterial, so one
 * copy lives at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using static Assets.Scripts.PersistentData;
using Assets.Scripts;

public class StoreDisplayShip : MonoBehaviour
{
    public Image ShipDesign;
    public Animator ShipThruster;
    public Animator ExplosionDisplay;
    public Animator BulletDisplay;
    public Image IonTrailDisplay;

    public string SkinId;
    public string ShipType;
    /// <summary>
    /// The material copy that this preview made last, destroyed when the next copy replaces it.
    /// </summary>
    private Material SkinMaterial;
    // Start is called before the first frame update
    void Start()
    {
        ResetShip();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ResetShip()
    {
		
		if (PlayerTemplate.ShipTypeKey == string.Empty)
		{
            // Random.Range with ints excludes the maximum, so with four bodies the index is 0 to
            // 3. The choice is written back to PlayerTemplate, so later resets keep it.
            int RandomIndex = Random.Range(0, UIHandler.instance.ShipSelectionBody.Length);
            PlayerTemplate.ShipTypeKey = UIHandler.instance.ShipSelectionBody[RandomIndex];

        }

        if (PlayerTemplate.ShipSkinKey == string.Empty)
        {
            int RandomIndex = Random.Range(0, UIHandler.instance.ShipSelectionColors.Length);
            PlayerTemplate.ShipSkinKey = UIHandler.instance.ShipSelectionColors[RandomIndex];
        }

        ShipType = PlayerTemplate.ShipTypeKey;
        SkinId = PlayerTemplate.ShipSkinKey;

        ShipDesign.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[PlayerTemplate.ShipTypeKey];
        ShipThruster.Play(PlayerTemplate.ShipThrusterKey);
        // Each ship type has its own vertical thruster offset, and x and z are pinned to zero.
        float thrusterOffset = AssetLabeler.instance.StoreThrusterOffset[PlayerTemplate.ShipTypeKey];
        this.ShipThruster.gameObject.transform.localPosition = new Vector3(0.0f, thrusterOffset, 0.0f);
        Material materialCopy = ShipDesign.material;
        // The copy is built from the current material, which may be the previous copy, before that
        // copy is destroyed below. Destroying first would leave nothing to copy from.
        materialCopy = new Material(materialCopy);
        materialCopy.SetTexture("Skin",AssetLabeler.instance.ShipTextureLabelsDict[SkinId]);
        Destroy(SkinMaterial);
        ShipDesign.material = SkinMaterial = materialCopy;
        ToggleShipDisplays(true);
        ExplosionDisplay.gameObject.SetActive(false);
        BulletDisplay.gameObject.SetActive(false);
        IonTrailDisplay.gameObject.SetActive(false);
    }
    public void SetShipDesign(string ShipID)
    {
        ShipType = ShipID;
        ShipDesign.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[ShipID];
        float thrusterOffset = AssetLabeler.instance.StoreThrusterOffset[ShipID];
        this.ShipThruster.gameObject.transform.localPosition = new Vector3(0.0f, thrusterOffset,0.0f);
    }
    public void SetShipThruster(string ThrustID)
    {
        ToggleShipDisplays(true);
        ShipThruster.Play(ThrustID);
    }
    public void SetExplosionAnim(string ExplosionID)
    {
        LogHandler.Log("SetExplosionAnim Id "+ ExplosionID);
        // Each call starts from the default speed, so a speed set for an earlier explosion does
        // not carry over to ids that have no map entry.
        ExplosionDisplay.speed = GameParameters.cShipDefaultExplosionSpeed;
        if (GameParameters.cShipExplosionSpeedMap.ContainsKey(ExplosionID))
        {
            ExplosionDisplay.speed = GameParameters.cShipExplosionSpeedMap[ExplosionID];
        }
        ExplosionDisplay.Play(ExplosionID);
    }
    public void SetBulletAnim(string BulletID)
    {
        BulletDisplay.Play(BulletID);
    }
    public void SetShipSkin(string SkinID)
    {
        ToggleShipDisplays(true);
        // The sprite comes from PlayerTemplate's ship type, not the ShipType field, so a hull
        // previewed with SetShipDesign is replaced by the saved one.
        ShipDesign.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[PlayerTemplate.ShipTypeKey];
        Material materialCopy = ShipDesign.material;
        materialCopy = new Material(materialCopy);
        materialCopy.SetTexture("Skin", AssetLabeler.instance.ShipTextureLabelsDict[SkinID]);
        this.SkinId = SkinID;
        Destroy(SkinMaterial);
        ShipDesign.material = SkinMaterial = materialCopy;
    }
    public void SetShipDualColorSkin(string SkinID)
	{
        Material materialCopy = ShipDesign.material;
        materialCopy = new Material(materialCopy);
        // Applies the texture stored under "White" rather than one for SkinID, then looks SkinID
        // up in the ship sprite dictionary. The SkinId and ShipType fields are left unchanged.
        materialCopy.SetTexture("Skin", AssetLabeler.instance.ShipTextureLabelsDict["White"]);
        Destroy(SkinMaterial);
        ShipDesign.material = SkinMaterial = materialCopy;
        ShipDesign.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[SkinID];
    }
    public void ToggleShipDisplays(bool on)
    {
        ShipDesign.gameObject.SetActive(on);
        ShipThruster.gameObject.SetActive(on);
        // The ion trail is hidden whichever way on goes. Only ToggleIonTrail shows it, and it does
        // so after calling this method.
        IonTrailDisplay.gameObject.SetActive(false);
    }
    public void ToggleExplosion(bool on)
    {
        ToggleShipDisplays(!on);
        ExplosionDisplay.gameObject.SetActive(on);
    }
    public void ToggleBullet(bool on)
    {
        ToggleShipDisplays(!on);
        BulletDisplay.gameObject.SetActive(on);
    }
    /// <summary>
    /// If an image is passed, its sprite is used for the trail; passing null keeps the current
    /// sprite.
    /// </summary>
    public void ToggleIonTrail(bool on, Image img = null)
    {
        ShipThruster.gameObject.SetActive(!on);
        ToggleShipDisplays(!on);
        IonTrailDisplay.gameObject.SetActive(on);
        if (img != null)
            IonTrailDisplay.sprite = img.sprite;
    }
}
