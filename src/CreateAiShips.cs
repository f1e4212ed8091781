using Assets.Scripts;
using PlayFab.ClientModels;
using System.Linq;
using UnityEngine;

public class CreateAiShips : MonoBehaviour
{
    // Used to keep track of when to next create an AI ship
    private float TimeForNextAIShipCreation;

    // Indicates that the ai ship creation process is complete
    public bool AllAIshipsCreated;

    // Used to indicate we should start creating AI ships
    private bool CreationStarted;

    // Used to keep track of the ai ships we have created.  We will go sequentialy for gameplay and make sure a ai ship exists for each index
    private int NextAiShipIndex;

    // Singleton
    public static CreateAiShips instance;

    private void Awake()
    {
        LogHandler.Log("Awake CreateAiShips object");

        // This object removes itself on startup
        LogHandler.Log("Destroying CreateAiShips object on client");
        // Destroying in Awake means Start and Update never run on this instance, and instance is
        // never assigned here.
        Destroy(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        LogHandler.Log("Start CreateAiShips object, will create one ai ships for spectators to find");

        // Create first AI now, so player has something to spectate for the intermission on startup
        CreateAnAiShip();

    }
    
    // Update is called once per frame
    void Update()
    {
        // done
        LogHandler.Log("AllAIshipsCreated so Removing CreateAiShips object");
        enabled = false;
        
    }

    public void StartCreatingAiShips()
    {
        LogHandler.Log("Starting creation CreateAiShips object");
        TimeForNextAIShipCreation = GetNextAiShipCreationTime();
        CreationStarted = true;
        NextAiShipIndex = 0;

    }

    // Used to find the next time we should create an ai ship.
    private float GetNextAiShipCreationTime()
    {
        // A value in seconds on the fixed-time clock; for example, fixedTime 100 with a range of 5
        // to 10 gives a value from 105 to 110.
        return (Time.fixedTime + UnityEngine.Random.Range(GameParameters.sTimeMinBetweenAIcreation, GameParameters.sTimeMaxBetweenAIcreation));
    }

    // Used to create a ai controlled ship.
    private void CreateAnAiShip()
    {
        LogHandler.Log($"CreateAiShips {NextAiShipIndex} ");

        // find the actual AI ship id
        int shipId = NextAiShipIndex + GameParameters.ShipsAiStartIndex;

        // Increment so the next creation uses the next index
        NextAiShipIndex++;

        // Reaching MaxAiShips only sets the flag; this call still creates a ship for the index it
        // just consumed, so the last ship is made at index MaxAiShips - 1.
        if (NextAiShipIndex >= GameParameters.MaxAiShips)
        {
            LogHandler.Log("Can not create anymore AI ships. Finished creation CreateAiShips object");
            AllAIshipsCreated = true;
        }

        // Decide what type of ship 
        int ShipTypepSelected = 1; // competition

        int tryCount = 0;

        // Caps the draws so a catalog where every ship type is reward-priced cannot loop forever;
        // after 25 tries the last type drawn is used even if it is reward-only.
        const int tryMax = 25; // avoid potential looping

        // Try to select an ai ship type  
        while (tryCount < tryMax)
        {
            tryCount++;

            // Random.Range with int bounds excludes the maximum, so the index is always a valid
            // position in AllShipTypes.
            ShipTypepSelected = UnityEngine.Random.Range(0, AssetLabeler.instance.AllShipTypes.Length); 

            var shipType = AssetLabeler.instance.AllShipTypes[ShipTypepSelected].SpriteLabelsKey;

            LogHandler.Assert(!string.IsNullOrEmpty(shipType), "Empty shiptype");

            CatalogItem catalogItemForShip = ControlCenter.instance.CatalogItemsStorage.Find(x => x.ItemId == shipType);

            // A type with no catalog entry is accepted at once, so types absent from the catalog
            // are always preferred over further random draws.
            if (catalogItemForShip == null)
            {
                // Allow this one as it may be a free item?
                LogHandler.LogWarning($"Missing {ShipTypepSelected} {shipType} in catalog will use it for AI player as it is probably a free item");

                break;
            }

            // Try to find a purchaseable ship
            if ((uint)catalogItemForShip.VirtualCurrencyPrices["KL"] == GameParameters.RewardPrice)
            {
                // Skip reward entries
                LogHandler.LogWarning($"Skipping {ShipTypepSelected} {shipType} for AI player");

                // Skips a reward-only type and draws again, which still counts towards tryMax.
                continue;
            }

            // Accept this one
            break;
        }

        // shuffle the cosmetics.
        ShipTemplate generatedShip = GenerateRandomCosmeticShip(ShipTypepSelected);

        // Create a name for this AI ship, component strings list
        string aiPlayerName = GameController.AssembleDataPlayerName(
            GameController.instance.GenerateName(),
            new[] { generatedShip.ShipTypeKey, generatedShip.ShipSkinKey, generatedShip.ShipThrusterKey, generatedShip.ShipIonTrailKey,
                generatedShip.ShipExplosionKey, generatedShip.ShipBulletKey, generatedShip.ShipBoosterKey }
        );

        // Save it locally
        GameController.instance.PlayerLongNames[shipId] = aiPlayerName;

        // Place the ship anywhere as it will be updated via the OCC on all clients
        ObjectControlCommand aiInfo = GameController.instance.PlaceNewShip(shipId);

        // Set it locally to get the ai ship prefab loaded
        GameController.instance.HandleOcc(aiInfo);
        // HandleOcc must run before this line, since it is what puts the ship object into
        // AllSpaceGameObjects at shipId for the cast below.
        LogHandler.Log($"Setting SpaceObjectId {shipId} shiptype to {ShipTypepSelected} from {((Ship)GameController.instance.AllSpaceGameObjects[shipId]).shipType}");

        ((Ship)GameController.instance.AllSpaceGameObjects[shipId]).shipType = ShipTypepSelected;

        // Make it ai controlled
        GameController.instance.AllSpaceGameObjects[shipId].ShipIsAIControlled = true;

        // Setup its nametag
        string nameActual = $"{shipId}={aiPlayerName}"; ;
        // The nametag string is "id=name", for example "12=Alpha|..." for ship 12.
        GameController.instance.HandleNameSet(nameActual);


        // The ship is made active and counted alive before the nameset goes out, so receivers see
        // a live ship.
        GameController.RespawnShip(shipId); // sets mShipState to active
        GameController.instance.ShipsAlive++;

        // Send out on nameset call
        GameController.instance.SendNameset();
    }

    /// <summary>
    /// Builds a random set of cosmetic keys for the given index into AllShipTypes; each enum key is
    /// the name of a random value between zero and the member count.
    /// </summary>
    public ShipTemplate GenerateRandomCosmeticShip(int shipType)
    {
        // Get count of thrust types
        int maxThrust = System.Enum.GetNames(typeof(Ship.ThrustTypes)).Length;

        // Get String count like a sequential array index
        int maxIon = System.Enum.GetNames(typeof(Ship.IonTextures)).Length;
        // These counts assume each enum runs from zero with no gaps, otherwise the cast can
        // produce a number with no name.
        int maxExplosion = System.Enum.GetNames(typeof(Ship.ExplosionTypes)).Length;
        int maxBullet = System.Enum.GetNames(typeof(Ship.BulletTypes)).Length;
        int maxBooster = System.Enum.GetNames(typeof(Ship.BoostTypes)).Length;
        int maxSkin = AssetLabeler.instance.AllShipTextures.Length;

        // Template is used to add type safety.  
        ShipTemplate cosmetics = new ShipTemplate()
        {
            ShipTypeKey = AssetLabeler.instance.AllShipTypes[shipType].SpriteLabelsKey,
            ShipSkinKey = AssetLabeler.instance.AllShipTextures[UnityEngine.Random.Range(0, maxSkin)].TextureLabelsKey,
            ShipThrusterKey = ((Ship.ThrustTypes)UnityEngine.Random.Range(0, maxThrust)).ToString(),
            ShipIonTrailKey = ((Ship.IonTextures)UnityEngine.Random.Range(0, maxIon)).ToString(),
            ShipExplosionKey = ((Ship.ExplosionTypes)UnityEngine.Random.Range(0, maxExplosion)).ToString(),
            ShipBulletKey = ((Ship.BulletTypes)UnityEngine.Random.Range(0, maxBullet)).ToString(),
            ShipBoosterKey = ((Ship.BoostTypes)UnityEngine.Random.Range(0, maxBooster)).ToString()
        };

        // Chance at custom skins.   Try some x times than give up.
        const int maxTryCount = 25; // avoid potential looping

        // Try to select an ai ship skin
        for (int ii = 0; ii < maxTryCount; ++ii)
        {
            // Select a random skin
            string skinType = AssetLabeler.instance.AllShipTextures[UnityEngine.Random.Range(0, maxSkin)].TextureLabelsKey;

            // Skin selection follows the same rules as ship type: a skin missing from the catalog
            // wins at once, and reward-priced skins are redrawn.
            LogHandler.Assert(!string.IsNullOrEmpty(skinType), "Empty skinType");

            CatalogItem catalogItemForSkin = ControlCenter.instance.CatalogItemsStorage.Find(x => x.ItemId == skinType);

            
            if (catalogItemForSkin == null)
            {   // Assume it is a free item that is never added back in
                LogHandler.LogWarning("Missing " + skinType + " in catalog, will use it for AI as it is probaly a free item");
                // Accept this one
                cosmetics.ShipSkinKey = skinType;
                break;
            }

            // Try to find a purchaseable skin
            if ((uint)catalogItemForSkin.VirtualCurrencyPrices["KL"] == GameParameters.RewardPrice)
            {
                LogHandler.LogWarning("Skipping skin " + skinType + " for AI player");
                continue;
            }

            cosmetics.ShipSkinKey = skinType;
            // Accept this one
            break;
        }
        // If every try hits a reward skin, the random skin chosen in the initialiser is kept,
        // which may itself be reward-only.
        return cosmetics; // Go with we got
    }
}
