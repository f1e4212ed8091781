/*
 * Holds inspector-assigned arrays of sprites, textures, animated textures and per-ship offsets,
 * and turns them into string-keyed dictionaries once, in Awake of the first instance, which then
 * becomes the scene-persistent singleton. Other code reads the dictionaries through
 * AssetLabeler.instance, for example AnimatedShipTextureManager's lookups of ship animation extras
 * and animated textures. The small serializable classes pair each asset or value with its key so
 * the arrays can be edited in the inspector.
 */
using Assets.Scripts;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AnimationExtra is stored only for AllShipTypes entries, where it becomes the value of
/// ShipSpriteLabelsExtraDict for that ship type.
/// </summary>
[System.Serializable]
public class SpriteLabelerClass
{
    public Sprite SpriteLabelsAsset;
    public string SpriteLabelsKey;
    public string AnimationExtra;
}

[System.Serializable]
public class AnimationLabelerClass
{
    public AnimationClip AnimationLabelsAsset;
    public string AnimationLabelsKey;
}

[System.Serializable]
public class TextureLabelerClass
{
    public Texture2D TextureLabelsAsset;
    public string TextureLabelsKey;
}

/// <summary>
/// Pairs a ship type with one thruster offset; the shop and game arrays fill separate dictionaries.
/// </summary>
[System.Serializable]
public class FloatLabelerClass
{
    public float ThrusterOffset;
    public string ShipTypeKey;
}

[System.Serializable]
public class ShieldOffsetLabelerClass
{
    public string ShipTypeKey;
    public Vector2 regularOffset;
    public Vector2 buffedOffset;
}
public class AssetLabeler : MonoBehaviour
{
    [Header("AllShipTypesSameOrderAndSizeAsStandardShipPrefabIonTrailPresets")]
    /// <summary>
    /// Gets unique ship sprites from ships art folder for each tyoe of ship
    /// </summary>
    /// 

    public SpriteLabelerClass[] AllShipTypes;
    /// <summary>
    /// GetAllShipTypeKeys asserts that this array has the same length as AllShipTypes, and does the
    /// same for AllShieldBuffedSprites and both thruster location arrays.
    /// </summary>
    public SpriteLabelerClass[] AllShieldSprites;
    public SpriteLabelerClass[] AllShieldBuffedSprites;
    public SpriteLabelerClass[] AllThrustIconSprites;
    public SpriteLabelerClass[] AllBoostIconSprites;
    public SpriteLabelerClass[] AllIonTrailIconSprites;
    public SpriteLabelerClass[] AllShipExplosionSprites;
    public SpriteLabelerClass[] AllBulletSprites;

    public SpriteLabelerClass[] AllSkinIcons;


    //textures
    public TextureLabelerClass[] AllShipTextures;

    /// <summary>
    /// Each entry has BuildFrames called and is then keyed by its Name, which
    /// AnimatedShipTextureManager matches against AnimatedTextureName.
    /// </summary>
    public AnimatedShipTexture[] AllAnimatedShipTextures;
    public TextureLabelerClass[] AllIonTrailTextures;

    //Floats
    public FloatLabelerClass[] ShopShipThrusterLocations;
    public FloatLabelerClass[] GameShipThrusterLocations;
    public ShieldOffsetLabelerClass[] GameShipShieldLocations;



    /// <summary>
    /// Filled by CreateDictionaries; they stay empty on any instance that is not the singleton.
    /// </summary>
    public Dictionary<string, Sprite> ShipSpriteLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, string> ShipSpriteLabelsExtraDict = new Dictionary<string, string>();
    public Dictionary<string, AnimatedShipTexture> AnimatedShipTextureDict = new Dictionary<string, AnimatedShipTexture>();
    public Dictionary<string, Sprite> ThrustIconLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, Sprite> IonTrailIconLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, Sprite> ExplosionIconLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, Sprite> BulletIconLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, Sprite> ShieldSpriteLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, Sprite> ShieldBuffedSpriteLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, Sprite> SkinIconLabelsDict = new Dictionary<string, Sprite>();
    public Dictionary<string, Texture2D> ShipTextureLabelsDict = new Dictionary<string, Texture2D>();
    public Dictionary<string, Texture2D> IonTrailLabelsDict = new Dictionary<string, Texture2D>();
    public Dictionary<string, float> StoreThrusterOffset = new Dictionary<string, float>();
    public Dictionary<string, float> GameThrusterOffset = new Dictionary<string, float>();
    public Dictionary<string, ShieldOffsetLabelerClass> GameShieldffsets = new Dictionary<string, ShieldOffsetLabelerClass>();

    /// <summary>
    /// Singleton instance
    /// </summary>
    public static AssetLabeler instance;
    /// <summary>
    /// Set true only after every dictionary is filled; an exception from a duplicate or null key
    /// part-way through leaves it false.
    /// </summary>
    [HideInInspector]
    public bool DictionariesCreated;

    private void Awake()
    {
        LogHandler.Log("AssetLabeler Awake");
        // A later instance keeps existing but returns here, so its dictionaries stay empty and
        // instance still points at the first one.
        if (instance != null)
        {
            LogHandler.Log("Ignoring request for another copy of AssetLabeler to be started.");
            return;
        }
        instance = this;

        // Keeps the singleton and its dictionaries alive across scene loads.
        DontDestroyOnLoad(gameObject);

        //These can never change so we're starting here
        ShipTypeKeys = null;
        // With the cache cleared, this rebuilds the key array and runs its length asserts before
        // the dictionaries are built.
        GetAllShipTypeKeys();
        CreateDictionaries();
    }

    public void OnDestroy()
    {
        LogHandler.Log(string.Format(" AssetLabeler OnDestroy() called. InGame: {0}", UIHandler.InGame));
    }

    /// <summary>
    /// Every loop uses Dictionary.Add, which throws on a duplicate or null key, so each key must be
    /// unique within its array; only AllSkinIcons duplicates are asserted first.
    /// </summary>
    private void CreateDictionaries()
    {
        LogHandler.Log("Building ShipSpriteLabelsDict ");
        foreach (SpriteLabelerClass thisSprite in AllShipTypes)
        {
            ShipSpriteLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
            // Stores the ship type's AnimationExtra, possibly null or empty;
            // AnimatedShipTextureManager treats either as no back/front animation.
            ShipSpriteLabelsExtraDict.Add(thisSprite.SpriteLabelsKey, thisSprite.AnimationExtra);
        }

        LogHandler.Log("Building GameShieldffsets");
        foreach (var thisOffset in GameShipShieldLocations)
        {
            GameShieldffsets.Add(thisOffset.ShipTypeKey, thisOffset);
        }

        //AnimatedTexture Setup
        foreach (var thisTexture in AllAnimatedShipTextures)
        {
            // BuildFrames runs before registration, so any texture reached through the dictionary
            // has had it called.
            thisTexture.BuildFrames();
            AnimatedShipTextureDict.Add(thisTexture.Name, thisTexture);
        }

        foreach (SpriteLabelerClass thisSprite in AllThrustIconSprites)
        {
            ThrustIconLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
        }

        foreach (SpriteLabelerClass thisSprite in AllIonTrailIconSprites)
        {
            IonTrailIconLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
        }

        foreach (SpriteLabelerClass thisSprite in AllShipExplosionSprites)
        {
            ExplosionIconLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
        }

        foreach (SpriteLabelerClass thisSprite in AllBulletSprites)
        {
            BulletIconLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
        }

        foreach (SpriteLabelerClass thisSprite in AllShieldSprites)
        {
            ShieldSpriteLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
        }
        foreach (SpriteLabelerClass thisSprite in AllShieldBuffedSprites)
        {
            ShieldBuffedSpriteLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
        }


        foreach (SpriteLabelerClass thisSprite in AllSkinIcons)
        {
            LogHandler.Assert(!SkinIconLabelsDict.ContainsKey(thisSprite.SpriteLabelsKey), "Duplicate key in AllSkinIcons " + thisSprite.SpriteLabelsKey);
            SkinIconLabelsDict.Add(thisSprite.SpriteLabelsKey, thisSprite.SpriteLabelsAsset);
        }

        foreach (TextureLabelerClass thisTexture in AllShipTextures)
        {
            ShipTextureLabelsDict.Add(thisTexture.TextureLabelsKey, thisTexture.TextureLabelsAsset);
        }

        foreach (TextureLabelerClass thisTexture in AllIonTrailTextures)
        {
            IonTrailLabelsDict.Add(thisTexture.TextureLabelsKey, thisTexture.TextureLabelsAsset);
        }

        foreach (FloatLabelerClass thisOffset in ShopShipThrusterLocations)
        {
            StoreThrusterOffset.Add(thisOffset.ShipTypeKey, thisOffset.ThrusterOffset);
        }

        foreach (FloatLabelerClass thisOffset in GameShipThrusterLocations)
        {
            GameThrusterOffset.Add(thisOffset.ShipTypeKey, thisOffset.ThrusterOffset);
        }

        DictionariesCreated = true;
    }

    private string[] ShipTypeKeys;
    /// <summary>
    /// Builds the key array on first use by copying SpriteLabelsKey from AllShipTypes in order,
    /// then returns the same cached array on later calls, so callers share it. Three AllShipTypes
    /// entries yield a three-element array in inspector order.
    /// </summary>
    public string[] GetAllShipTypeKeys()
    {
        LogHandler.Assert(AllShipTypes != null, "Missing AllShipTypes array!");

        int numPrefabs = AllShipTypes.Length;
        // An empty cached array is rebuilt too, though with zero ship types the rebuild is empty
        // again.
        if (ShipTypeKeys == null || ShipTypeKeys.Length < 1)
        {
            ShipTypeKeys = new string[numPrefabs];
            for (int i = 0; i < numPrefabs; i++)
            {
                ShipTypeKeys[i] = AllShipTypes[i].SpriteLabelsKey;
            }
        }

        // These asserts run on every call and flag parallel arrays whose length differs from
        // AllShipTypes.
        LogHandler.Assert(numPrefabs == AllShieldBuffedSprites.Length, string.Format("Mismatch in AllShipKeys {0} and AllShieldBuffedSprites {1}", numPrefabs, AllShieldBuffedSprites.Length));
        LogHandler.Assert(numPrefabs == AllShieldSprites.Length, string.Format("Mismatch in AllShipKeys {0} and AllShieldSprites {1} ", numPrefabs, AllShieldSprites.Length));
        LogHandler.Assert(numPrefabs == GameShipThrusterLocations.Length, string.Format("Mismatch in AllShipKeys {0} and GameShipThrusterLocations {1}", numPrefabs, GameShipThrusterLocations.Length));
        LogHandler.Assert(numPrefabs == ShopShipThrusterLocations.Length, string.Format("Mismatch in AllShipKeys {0} and AllSShopShipThrusterLocationshieldBuffedSprites {1} ", numPrefabs, ShopShipThrusterLocations.Length));

        return ShipTypeKeys;
    }

}
