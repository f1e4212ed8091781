using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AssemblyCSharp.Assets.Scripts;
using Newtonsoft.Json;
using UnityEngine;

/*
 * GameParameters is a data container that is downloaded from a PlayFab User Record
 */
namespace Assets.Scripts
{ 
	[DataContract]
    public class GameParameters
    {
        /*
        *  ________________________________________________________________________________________
        *                          Constants that drive communication latency
        *  ________________________________________________________________________________________
        */
        public const double FPS100 = 1.0 / 100;
        public const double FPS60 = 1.0 / 60;
        public const double FPS50 = 1.0 / 50;
        public const double FPS30 = 1.0 / 30;
        public const double FPS25 = 1.0 / 25;
        public const double FPS20 = 1.0 / 20;
        public const double FPS15 = 1.0 / 15;
        public const double FPS10 = 1.0 / 10;
        public const double FPS7 = 1.0 / 7;
        public const double FPS5 = 1.0 / 5;
        public const double FPS4 = 1.0 / 4;
        public const double FPS3 = 1.0 / 3;
        public const double FPS2 = 1.0 / 2;
        public const double FPS1 = 1.0 / 1;

        // ***CRITICAL***  This string has to match the PlayFab VERSION in
        // PlayFab.  It is used to determine if the client and server are the same version.
        // It is set in the Assets\Scripts\PlayFab\DownloadGameParameters.cs as playFabVersion and in the requests to
        // Matchmaker.  If you change this, you must update those!
        public const string PlayFabBuildName = "FinalPilot.126.1g";

        // ***CRITICAL***  This string has to match the ClientVersion on PlayFab. It should match the
        // version above.
        public const string ClientVersion = "126.1g";
        public static string VersionString
        {
            get
            {
                return ClientVersion;
            }
        }
        public static bool IsSteamBuild
        {
            get
            {
                return SteamManager.Initialized;
            }
        }

        /// <summary>
        /// Suffix of the server build name for this platform; the desktop build has none, so the
        /// build name the client looks for is PlayFabBuildName.
        /// </summary>
        public static class ClientPlatform
        {
            public const string BuildName = "";
        }

        #region Data
        [DataMember]
        public static string BuildThatCreatedTheseKeys = PlayFabBuildName;

        /// <summary>
        /// DiscordID for FinalPilot.  Will be used in the future.
        /// </summary>
        [DataMember]
        public static long DiscordClientID = 0;

        [DataMember]
        public static long DiscordApplicationID = 0;

        [DataMember]
        public static bool sServerLogging = true;

        [DataMember]
        public static bool cClientLogging = true;

        [DataMember]
        public static bool bServerAuthorityBuffs = false;

        [DataMember]
        public static bool bServerAuthorityGems = false;

        [DataMember]
        public static bool bServerAuthorityAsteroids = false;

        /// <summary>
        /// Currently freighters are client controlled.  This setting can make them server controlled
        /// so their positions and explosions are guaranteed to be synchronized
        /// This does not control freighter destruction yet. This is under development
        /// only for experts.
        /// </summary>
        [DataMember]
        public static bool bServerAuthorityFreighters = false;

        /*
         *********************************
         * Silent Teleport Settings
         **********************************
         */
        [DataMember]
        public static bool cAntiTeleportSubSystem = false; // Precalculate more points at a slower rate. Increase velocity and step multiplier

        [DataMember]
        public static float cAntiTeleportThresholdSqrd = 4.0f;

        [DataMember]
        public static float cAntiTeleportFPS = (float)FPS50; // precalculate more points at a slower rate. Increase velocity and step multiplier

        [DataMember]
        public static float cAntiTeleportStepMultiplier = 0.04f; // Cover 2.2 steps

        [DataMember]
        public static float cAntiTeleportVelocity = 2.0f; // Add an additional velocity compared to the percentages

        [DataMember]
        public static float sAIPercentChancePlayerKiller = 25.0f;

        /// <summary>
        /// Normally the AI does not become player killer until the red zone but we can
        /// change this for testing.  0-4.
        /// </summary>
        [DataMember]
        public static int sAIZoneBecomesPK = 3;

        [DataMember]
        public static bool sAIInitialSpawnByFreighter = true;

        [DataMember]
        public static int sAISpawnByPlayerCount = 2;

        [DataMember]
        public static bool sAIRespawn = true;

        [DataMember]
        public static int sAIRespawnLimiter = 60;

        [DataMember]
        public static float AITimeBetweenInputChanges = 0.1f;

        [DataMember]
        public static float AIAsteroidDetectionDistance = 25f;

        [DataMember]
        public static float sAITimeToEvadeAfterShotLowHealth = 5;

        [DataMember]
        public static float AIOtherShipDetectionDistance = 15f;

        [DataMember]
        public static float AITargetDetectionRadius = 150f;

        [DataMember]
        public static float AIMaintainTargetRadius = 175f;

        [DataMember]
        public static float FirstZoneFreighterRange = 2222;

        [DataMember]
        public static float AIFireRange = 200f;

        [DataMember]
        public static float AIReflexDelayMin = 0.1f;

        [DataMember]
        public static float AIReflexDelayMax = 0.25f;

        [DataMember]
        public static float AIEvadeTimerMin = 1.5f;

        [DataMember]
        public static float AIEvadeTimerMax = 3f;

        [DataMember]
        public static float AICrystalDetectionRadius = 200;

        [DataMember]
        public static float AIAsteroidDetectionRadius = 150;

        [DataMember]
        public static float AIAsteroidMiningFireDistance = 60;

        [DataMember]
        public static float AIAsteroidMiningMoveDistance = 50;

        [DataMember]
        public static float AICoverPointDistance = 15;

        [DataMember]
        public static float AITakeCoverThreshold = 40f;

        [DataMember]
        public static float AIAsteroidCoverDistance = 40f;

        [DataMember]
        public static float AIAcceptableDistanceFromCenterModifier = 0.8f; // stay 80% of the zone away from center

        [DataMember]
        public static float AIRandomTurnTimerMin = 2f;

        [DataMember]
        public static float AIRandomTurnTimerMax = 5f;

        [DataMember]
        public static float AILongDistanceTimerMin = 10f;

        [DataMember]
        public static float AILongDistanceTimerMax = 20f;

        [DataMember]
        public static float AIShortDistanceTimerMin = 3f;

        [DataMember]
        public static float AIShortDistanceTimerMax = 8f;

        [DataMember]
        public static float AITimeShipHeardAfterNoise = 0.25f;

        [DataMember]
        public static float AIAudioDetectionRadius = 300f;

        [DataMember]
        public static float AIFireSidewaysDirectionModMin = 20f;

        [DataMember]
        public static float AIFireSidewaysDirectionModMax = 30f;

        [DataMember]
        public static float AIGetCloserDistance = 80f;

        [DataMember]
        public static float AIOvershootTimerMin = .3f;

        [DataMember]
        public static float sAIOvershootTimerMax = 1.0f;

        [DataMember]
        public static float sAIPercentRandomFire = 5.0f;

        [DataMember]
        public static int sAIEnergyThesholdRandomFire = 10;

        #region Ship Attack Settings

        [DataMember]
        public static float sAIShipCollisionDistance = 10f;

        [DataMember]
        public static float sAIRamThreshold = 50f;

        [DataMember]
        public static float sAIRamPercentChance = 25f;

        [DataMember]
        public static float sAIPercentHealthDynamicToHunt = 75.0f;

        [DataMember]
        public static float sAIShortRangeDetectShips = 65f;

        [DataMember]
        public static float sAIEvaderTypeFleeThreshold = 70f;

        [DataMember]
        public static float sAIHunterTypeFleeThreshold = 40f;

        /// <summary>
        /// Fleeing if the percent of health is less than the flee threshold.
        /// </summary>
        [DataMember]
        public static int AIFleeThreshold = 40;

        [DataMember]
        public static float sAIZoneSentryCenterDistance = 100f;

        #endregion

        #region AI Personality Percentages

        // These percentages determine the chance that the Ai's personality
        // are generated.  The sum of these values should equal 100%

        [DataMember]
        public static float sAIDynamicTypePercent = 80.0f;

        [DataMember]
        public static float sAIHunterTypePercent = 70.0f;

        [DataMember]
        public static float sAITacticalTypePercent = 5.0f;

        [DataMember]
        public static float sAIEvaderTypePercent = 5.0f;

        [DataMember]
        public static float sAIMinerTypePercent = 5.0f;

        [DataMember]
        public static float sAIJoyrideTypePercent = 5.0f;

        [DataMember]
        public static float sAIDefenderTypePercent = 5.0f;

        [DataMember]
        public static float sAIZoneSentryTypePercent = 5.0f;

        #endregion

        [DataMember]
        public static float AICrystalBoostDistance = 50f;

        [DataMember]
        public static float AICombatHaltDistanceMin = 25;

        [DataMember]
        public static float AICombatHaltDistanceMax = 70;

        [DataMember]
        public static float AIDefenderEnterOrbitDistance = 75f;

        [DataMember]
        public static float AIDefenderExitOrbitDistance = 100f;

        /// <summary>
        /// Determines the percent chance that an AI will target a freighter
        /// </summary>
        [DataMember]
        public static float AIFreighterTargetPercent = 70f;

        #region Asteroids

        /// <summary>
        /// The max velocity in X or Y direction of any asteroid.
        /// </summary>
        [DataMember]
        public static float AsteroidMaxVelocityPerAxis = 7f;

        /// <summary>
        /// This constant represents the % chance that an asteroid
        /// will damage a ship each time the zones are collapsed.
        /// Example: 0.1f, or 0.1 (10%) means that 10% of the time
        /// a collapse occurs every other asteroid in the red zone will
        /// take damage.
        /// </summary>
        [DataMember]
        public static float AsteroidChanceOfDamageInRedZonePerZoneUpdate = 0.2f;

        [DataMember]
        public static int AsteroidsInitialNumberOf = 200;

        [DataMember]
        public static int AsteroidXlCreatesLarge = 2;

        [DataMember]
        public static int AsteroidLargeCreatesMedium = 2;

        [DataMember]
        public static int AsteroidMediumCreatesSmall = 2;

        /// <summary>
        /// Small asteroids per initial asteroid. With the defaults, 2 × 2 × 2 = 8. This is computed
        /// once, so changing the split counts at runtime does not update it.
        /// </summary>
        [DataMember]
        public static int AsteroidsNumberSmallChildren = AsteroidXlCreatesLarge *
                                                  AsteroidLargeCreatesMedium * AsteroidMediumCreatesSmall;

        // When placing an asteroid, how many times to detect close objects without damage
        [DataMember]
        public static int AsteroidAttemptsToPlaceWithoutDamage = 3;

        // When there is a failure, the placer will attempt to place the asteroid in a
        // different location.  It will try a new spot this many times.
        [DataMember]
        public static float AsteroidCheckPlacementRadius = 3.0f;

        // This is used to create all the space objects.  This is an initial estimate
        // of the number of little asteroids that could potntially exist.  This is used to create the
        // poolsVery simple algorithm to estimate max number of asteroids.  Assumption is XL can split into one more Large
        // and Medium is 50% of large volume so theoretically every two mediums split into 1 more. We create 3:2 more
        // since only 2/3 of circumference is visible when it splits into 2 small children
        [DataMember]
        public static int AsteroidPotentialAsteroids =
                AsteroidsNumberSmallChildren * AsteroidsInitialNumberOf;

        [DataMember]
        public static int ShipBulletDamage = 10;

        /// <summary>
        /// Health per asteroid size, from the bullet damage, which is declared just above so that
        /// it is set before this initializer runs.
        /// </summary>
        [DataMember]
        public static int[] AsteroidHealthBySize = new int[] { ShipBulletDamage, ShipBulletDamage*2, ShipBulletDamage*2,
                                                               ShipBulletDamage*3, 0};

        [DataMember]
        public static float[] AsteroidExplosionSpeedBySize = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };

        [DataMember]
        public static float[] AsteroidExplosionScaleBySize = new float[] { 2.0f, 3.0f, 5.0f, 8.0f };

        /// <summary>
        /// The initializer sees FreighterStartIndex and MaxFreighters before they are set, because
        /// they are declared further down. UpdateConstants must set the real value.
        /// </summary>
        public static int AsteroidStartIndex = FreighterStartIndex + MaxFreighters;

        #endregion

        #region Buff Settings

        /// <summary>
        /// How many buffs in freighter drops that triggers and bounty by one player. Once in
        /// for each team.
        /// </summary>
        [DataMember]
        public static int sBountyTrgger = 30;

        /// <summary>
        /// When the client player has this many buffs, they will see a popup the first time.  It will be an alert to unequip
        /// immediately.  Arc will the left
        /// </summary>
        [DataMember]
        public static int cBuffsNeededForPopup = 4;

        /// <summary>
        /// This determines how close a buff needs to get to a ship before being picked up.
        /// </summary>
        [DataMember]
        public static float sBuffDropDistance = 10;

        // Buff definitions
        [DataMember]
        public static float BuffMaxSpeedPercentIncrease = 25;

        [DataMember]
        public static float BuffShieldRechargeMultiplier = 2.0f;

        [DataMember]
        public static float BuffShieldRechargeDelayPercentModifier = 50;

        [DataMember]
        public static float BuffShieldIncrease = 25;

        [DataMember]
        public static float BuffBounceShipFreezeTime = 2f;

        [DataMember]
        public static float BuffBounceShipMultiplier = 3f;

        [DataMember]
        public static float BuffBounceShipMinVelocity = 50;

        [DataMember]
        public static float BuffBounceAstFrghtMultiplier = 1.2f;

        [DataMember]
        public static float BuffBounceAstFrghtMinVelocity = 35f;

        [DataMember]
        public static float BuffBounceDamagePercentModifier = 125;

        [DataMember]
        public static float BuffFireRatePercentIncrease = 15;

        [DataMember]
        public static int BuffEnergyCapacityIncrease = 5;

        [DataMember]
        public static int BuffBulletDamageIncrease = 2;

        [DataMember]
        public static int BuffBulletDamageSizePercentIncrease = 15;

        [DataMember]
        public static int BuffRedZoneDamagePercentDecrease = 75;

        [DataMember]
        public static float BuffRadarCloakedOpacityPercent = 0; // completely cloaked on radar

        [DataMember]
        public static float cBuffRadarFovPercent = 25;

        [DataMember]
        public static float BuffThrusterAnimScale = 1.15f;

        /// <summary>
        /// Depends on HealthCrystalStartIndex and MaxCrystals, which are declared later. The value
        /// is only correct after UpdateConstants.
        /// </summary>
        public static int BuffStartIndex = HealthCrystalStartIndex + MaxCrystals;

        /// <summary>
        /// Display the buff info for 5 seconds after it is picked up
        /// </summary>
        [DataMember]
        public static int BuffTooltipTimeToDisplayOnPickup = 5;

        /// <summary>
        /// The bullet explosion size will be a multiplier larger when a ship drops a buff and it explodes.  This will sync it up
        /// </summary>
        [DataMember]
        public static float BulletExplosionSizeMultiplier = 2.0f;

        #endregion

        #region Bullet Settings
        [DataMember]
        public static BulletIonTrailSettings cBulletDefaultIonTrail = new BulletIonTrailSettings
        {
            Color = new Color32(255, 255, 255, 255),
            YPosition = 0,
            StartWidth = 0.45f,
            Time = 0.5f
        };

        [DataMember]
        public static Dictionary<string, BulletIonTrailSettings> cBulletIonTrailOverrides =
            new Dictionary<string, BulletIonTrailSettings>
            {
                ["BulletBluebolt"] = new BulletIonTrailSettings { Color = new Color32(0, 51, 255, 255) },
                ["BulletArrowhead"] = new BulletIonTrailSettings { Color = new Color32(0, 255, 239, 255) },
                ["BulletFlicker"] = new BulletIonTrailSettings { Color = new Color32(214, 65, 255, 255) },
                ["BulletInferno"] = new BulletIonTrailSettings { Color = new Color32(255, 180, 0, 255) },
                ["BulletSparkler"] = new BulletIonTrailSettings { Color = new Color32(255, 239, 0, 255) },
                ["BulletToxic"] = new BulletIonTrailSettings { Color = new Color32(84, 247, 188, 255) },
                ["BulletAfterglow"] = new BulletIonTrailSettings { Color = new Color32(0, 255, 255, 255) },
                ["BulletIced"] = new BulletIonTrailSettings { Color = new Color32(0, 51, 255, 255) },
                ["BulletOrdnance"] = new BulletIonTrailSettings { Color = new Color32(255, 239, 0, 255) },
                ["BulletPinpoint"] = new BulletIonTrailSettings { Color = new Color32(0, 51, 255, 255) },
                ["BulletSunflare"] = new BulletIonTrailSettings { Color = new Color32(255, 239, 0, 255) }
            };

        #endregion

        /// <summary>
        /// The client camera lags the actual ship by this number of local units.  If 0, then the camera is exactly over the ship.
        /// </summary>
        [DataMember]
        public static float ClientCameraLocation = 50;  // can be any non-zero value

        [DataMember]
        public static CloakData CloakInfo = new CloakData
        {
            RechargeTime = 5f, Opacity = 0.05f, SelfOpacity = 0.15f, NametagOpacity = 0f
        };

        [DataMember]
        public static BoostData ShipBoostInfo = new BoostData()
        {
            MaxSpeedModifier = 2f, RechargePerSecond = 10f, RechargeStartTime = 3f, UsagePerSecond = 20f,
            ShowBoostBubble = true
        };

        /// <summary>
        /// The distance away from he parent ship that a clone ship appears
        /// </summary>
        [DataMember]
        public static float ClonedShipDistance = 4;

        [DataMember]
        public static string sErrorSameAccount = "Account already playing";

        #region Freighters

        [DataMember]
        public static int FreighterHealth = 300;

        /// <summary>
        /// How far off the boundary freighters will spawn and move towards
        /// </summary>
        [DataMember]
        public static int FreighterMapBoundaryOffset = 300;

        [DataMember]
        public static float FreighterMaxSpeed = 11;

        [DataMember]
        public static float FreighterMaxSize = 10;

        /// <summary>
        /// Offset on each axis from the object a freighter is spawned by, or a ship is warped to.
        /// </summary>
        [DataMember]
        public static float RRSpawnDistanceFromSource = 50;

        [DataMember]
        public static int PercentChanceFreighterStartsRedZone = 20;

        // Distance from the center of the map that the freighter will be destroyed
        [DataMember]
        public static float FreighterCloseDistance = 400;

        [DataMember]
        public static float FreighterFarDistance = 800;

        [DataMember]
        public static float FreighterDisappearDistance = 1200;

        // This is really being used as a max now since FreighterSpawner "FixupNumberOfFreighters" will override
        // per zone.
        [DataMember]
        public static int[] FreighterCountByZone = new int[] { 12, 8, 5, 3, 0, 0, 0, 0};

        [DataMember]
        public static float FreighterExplosionSpeed = 1.5f;

        [DataMember]
        public static float FreighterExplosionScale = 3;

        [DataMember]
        public static string FreighterExplosionAnimation = "ExplosionDetonation";

        /// <summary>
        /// MaxShips is declared further down, so this starts at 0 until UpdateConstants runs.
        /// </summary>
        public static int FreighterStartIndex = MaxShips;

        #endregion

        [DataMember]
        public static int cMaxGamesPlayedForInstructions = 2;

        #region Graphics

        /// <summary>
        /// If quality is automatically lowered due to FPS the FPS threshold to lower quality
        /// </summary>
        [DataMember]
        public static float cGraphicsAutoLowerThresholdFPS = 20;

        /// <summary>
        /// If quality is automatically raised due to FPS the FPS threshold to raise quality
        /// once it has been lowered
        /// </summary>
        [DataMember]
        public static float cGraphicsAutoRaiseThresholdFPS = 30;

        /// <summary>
        /// The minimum quality value the client can be
        /// </summary>
        [DataMember]
        public static int cGraphicsMinQuality = 2;

        /// <summary>
        /// The maximum quality value the client can be
        /// </summary>
        [DataMember]
        public static int cGraphicsMaxQuality = 4;

        /// <summary>
        /// If true, only admins can change quality
        /// </summary>
        [DataMember]
        public static bool cGraphicsAutoAdminOnly = false;
        #endregion

        #region Health Crystals

        [DataMember]
        public static int HealthCrystalsSpawnMaxRange = 10;

        [DataMember]
        public static int HealthCrystalsSpawnedPerDrop = 2;

        [DataMember]
        public static float HealthCrystalsLifeSpan = 30f;

        [DataMember]
        public static int HealthCrystalValue = 5;

        [DataMember]
        public static int HealthCrystalDamageValue = 10;

        /// <summary>
        /// Time after a spawn before a health crystal will cause damage.  This is to avoid when a player dies immediately picking
        /// up crystals
        /// </summary>
        [DataMember]
        public static float HealthCrystalDamageDelay = 1.5f;


        /// <summary>
        /// AsteroidStartIndex is still 0 at initialization time because its inputs are declared
        /// later. UpdateConstants fixes it.
        /// </summary>
        public static int HealthCrystalStartIndex = AsteroidStartIndex + MaxAsteroids;

        /// <summary>
        /// One value per zone stage, eight entries that rise from 1 to 8.
        /// </summary>
        [DataMember]
        public static int[] HealthToDepleteInRedZone = new int[]
        {
            1,2,3,4,5,6,7,8
        };
        #endregion

        #region Map
        [DataMember]
        public static int MapSizeX = 2333;

        /// <summary>
        /// The Y map is set to a specific ratio in ZoneCollapsing.cs in the Awake method.
        /// This value is modified at that time since the background is a rectangle.
        /// Either MapSizeX or MapSizeY should be set in config file.
        /// </summary>
        [DataMember]
        public static int MapSizeY = 2188;

        /// <summary>
        /// Will the midground objects stay the same between new games starting without restarting the server.
        /// Dev mode would be false.
        /// </summary>
        [DataMember]
        public static bool sMapMidgroundDifferentEveryGame = true;

        /// <summary>
        /// Seed used when sMapMidgroundDifferentEveryGame is false
        /// </summary>
        [DataMember]
        public static int sMapMidgroundSeed = 1234;

        #endregion

        #region Matchmaker
        [DataMember]
        public static float MatchmakerDeadmanTimeout = 60.0f;

        [DataMember]
        public static float MatchmakerMinTimeBetweenWaits = 2.0f;


        [DataMember]
        public static float MatchmakerMaxTimeBetweenWaits = 6.0f;

        [DataMember]
        public static float MatchmakerLockExpirationTime = 60.0f;

        /// <summary>
        /// Maximum number of asteroids per packet
        /// </summary>
        [DataMember]
        public static int MaxAsteroidsPerSync = 100;

        [DataMember]
        public static int MaxAsteroids = 550;

        public const int MaxBuffTypes = 13;
        public const int MaxBuffsPerShip = 4;
        public static int MaxBuffsInSpace = 30;

        /// <summary>
        /// Integer division. With the default 550 asteroids this gives 137. Changing MaxAsteroids
        /// later does not change this value.
        /// </summary>
        [DataMember]
        public static int MaxCrystals = MaxAsteroids / 4;

        /// <summary>
        /// A keepsake for future software developers.  The way this was tested and how it should be is different.  The
        /// ZoneCollapsing.cs in awake goes through waves.  The way this was tested, it was done
        /// in one wave instead of evenly spaced.  To get this tested in subsets, you have to
        /// alter the GameParameters.MaxFreighters value to isolate one or two waves (testMaxFreighter) and then
        /// change GameParameters.sMaxFreighters back to 30 after you have confirmed the functionality is okay.
        /// </summary>
        public static int MaxFreighters = 30;

        [DataMember]
        public static float MaxHealth = 100;

        /// <summary>
        /// MaxShips is still 0 when this initializer runs, so the total undercounts until
        /// UpdateConstants runs.
        /// </summary>
        public static int MaxSpaceObjects = MaxShips + MaxAsteroids + MaxCrystals + MaxFreighters + MaxBuffsInSpace;

        [DataMember]
        public static float MaxShield = 50;

        [DataMember]
        public static int MaxEnergy = 20;

        /// <summary>
        /// MaxAiShips, MaxPlayerShips and bMaxExtraSpectators are declared below, so this is 0 at
        /// load. It is recomputed in UpdateConstants.
        /// </summary>
        public static int MaxShips = MaxAiShips + MaxPlayerShips + bMaxExtraSpectators;

        /// <summary>
        /// The buff slot (after the three pickup slots) that holds the bounty weapon.
        /// </summary>
        public const int ExtraBuffSlot = 3;

        /// <summary>
        /// GameController.ActiveShips value of a ship with no death recorded; any other value is
        /// the id of what killed it.
        /// </summary>
        public const int PlayerNotSeenYetFromServer = -1;

        /// <summary>
        /// Killer id for deaths by asteroid collision or with no ship to blame.
        /// </summary>
        public const int ShotByAsteroid = -4;

        /// <summary>
        /// First field of every room message.
        /// </summary>
        public static string messageMagic = "GS";
        /// <summary>
        /// Also reads fields that are still 0 at load time.
        /// </summary>
        public static int bMaxPlayersAndExtraSpecShips = MaxPlayerShips + bMaxExtraSpectators;

        [DataMember]
        public static int MaxAiShips = 60;

        [DataMember]
        public static int MaxPlayerShips = 60;

        [DataMember]
        public static int bMaxExtraSpectators = 20;

        [DataMember]
        public static int bGetTimeRetries = 10;

        [DataMember]
        public static int bGetTimeTimeout = 30;

        [DataMember]
        public static int MaxPacketSize = 25000;

        [DataMember]
        public static int MaxPacketSeqDifference = 30;

        [DataMember]
        public static int MaxRespawnTries = 20;

        [DataMember]
        public static float MaxRespawnSafeDistance = 5f;

        #endregion
        
        #region Midground
        [DataMember]
        public static int MidgroundObjectCountMin = 300;

        [DataMember]
        public static int MidgroundObjectCountMax = 400;

        /// <summary>
        /// Objects will not spawn closer to each other than this number.  It can still become a little closer later.
        /// </summary>
        [DataMember]
        public static float MidgroundObjectMinDistance = 150f;

        [DataMember]
        public static bool cMidgroundParallaxOn = true;

        /// <summary>
        /// Speed of the closet parallax layer.  Index 0 is closet.
        /// Speed of position change in Vector3.Distance units.  5 will move about 1 unit while you are moving
        /// at max rate.
        /// </summary>
        [DataMember]
        public static float[] cMidgroundParallaxModifiers = new float[] {500, 300, 100};

        #endregion

        #region Networking

        /// <summary>
        /// True if we should use WebRTC, false if we should use websockets. True will not work if
        /// GameParameters.SubsystemWebRTC = false. Send that too.
        /// </summary>
        [DataMember]
        public static bool NetworkUseWebRTC = true;

        #region Network Throttling
       
        [DataMember]
        public static int NetworkClientThrottleMax = 25;

        [DataMember]
        public static float NetworkClientThrottleMultiplier = 2.0f;

        #endregion

        /// <summary>
        /// Set to 0 to use all Reliable packets, uint.maxvalue to use all unReliable packets, or a value in
        /// between to mix the two.
        /// </summary>
        [DataMember]
        public static uint bNetworkCountUseReliable = 30;
        #endregion

        #region Parallax

        /// <summary>
        /// Standard algorithm to calc all star positions.
        /// </summary>
        [DataMember]
        public static int ParallaxStarVersion = 3;

        /// <summary>
        /// When ParallaxStarVersion=0, the star spacing was calculated with this formula.
        /// Star Count=(Cells+Star Spacing/Cell Length)*2 . (a constant)
        /// The above formula is not very useful for changing the number of stars on the playing field
        /// </summary>
        [DataMember]
        public static int ParallaxStarSpacingForVersion0 = 50;

        /// <summary>
        /// If the star spacing will be calculated by the size of the map, then a spacing parameter is needed 
        /// expressed in Unity distance. The Near star spacing is this amount.
        /// </summary>
        [DataMember]
        public static float ParallaxStarSpacing = 120f;

        [DataMember]
        public static float ParallaxStarScaleMin = 0.5f;

        [DataMember]
        public static float ParallaxStarScaleMax = 1.5f;

        [DataMember]
        public static float ParallaxV1FarStarModifier = 3333f;

        [DataMember]
        public static float ParallaxV1NearStarModifier = 222f;

        [DataMember]
        public static float ParallaxV2FarStarModifier = 3f;

        [DataMember]
        public static float ParallaxV2NearStarModifier = 2f;

        #endregion

        /// <summary>
        /// If the number of players is less than this threshold when the matchmaker
        /// queries us and we have been alive for more than server constant 
        /// sWaitForMorePlayersThreshold, then we can be early started without
        /// having the requisite number of ships.
        /// </summary>

        [DataMember]
        public static int PlayerCountEarlyStartThreshold = 2;
        
        [DataMember]
        public static bool PlayZoneOnRadarOnly = true;

        [DataMember]
        public static float cRadarBaseFov = 150;

        [DataMember]
        public static float RadarRotationSpeed = 2;

        /// <summary>
        /// Color converts implicitly to Vector4 (r, g, b, a).
        /// </summary>
        [DataMember]
        public static Vector4 RadarColorShip = Color.red;

        [DataMember]
        public static Vector4 RadarColorShipWithBuff = Color.yellow;

        [DataMember]
        public static Vector4 RadarColorBuff = Color.yellow;

        [DataMember]
        public static float RadarOpacityPercent = 75;

        #region Zone Collapsing

        /// <summary>
        /// One rule per zone stage, eight in all, each stored as a Vector2 of two numbers. The last
        /// entry is (0, 0).
        /// </summary>
        [DataMember]
        public static Vector2[] RedZoneClosureRules = new Vector2[] { new Vector2(80, 120), new Vector2(60, 90), new Vector2(40, 90), 
            new Vector2(20, 90), new Vector2(10, 60), new Vector2(5, 60), new Vector2(2, 30), new Vector2(0,0)};

        #endregion

        #region Ranked
        [DataMember]
        public static int RewardPrice = 999;

        [DataMember]
        public static string[] cRewardShips = new string[]
        {
            "ShipSpire", "ShipIllusive", "ShipSpectra", "ShipDigamma", "ShipBones"
        };

        /// <summary>
        /// Each threshold pairs by index with cRewardShips, so both arrays need the same length and
        /// order.
        /// </summary>
        [DataMember]
        public static int[] cRewardShipsTrigger = new int[]
        {
            10,30,100,300,1000
        };

        [DataMember]
        public static string[] cRewardSkins = new string[]
        {
            "BronzeAnimated", "SilverAnimated", "GoldAnimated", "PlatinumAnimated", "CrimsonAnimated"
        };

        /// <summary>
        /// Each threshold pairs by index with cRewardSkins.
        /// </summary>
        [DataMember]
        public static int[] cRewardSkinsTrigger = new int[]
        {
            200,600,2000,6000,20000
        };

        #endregion

        /// <summary>
        ///  When the user presses primary firing button, it can only fires once every
        /// this many seconds regardless of how long the button is pressed.
        /// </summary>
        [DataMember]
        public static float SecondsBetweenValidFire = 0.25f;

        /// <summary>
        /// If the player remains off the map for this many seconds, they will die. They will not bounce off the north
        /// and south walls
        /// </summary>
        [DataMember]
        public static float SecondsUntilOutsideMapDeath = 10f;

        #region Ship Spawning

        [DataMember]
        public static bool sShipInitialSpawnByFreighter = true;

        [DataMember]
        public static float sShipMinSpawnDistance = 35;

        [DataMember]
        public static float sShipMaxSpawnDistance = 60;

        // Smoke is (var / 4) * 3
        // Ship is (var / 4) * 1
        // Freighter is (var / 4) * 12;
        // Sync Bubble is based off of (var / 4) * 12
        [DataMember]
        public static float cShipExplosionSizeMultiplier = 2f;

        [DataMember]
        public static float cFreighterSpawnSizeMultiplier = 12f;

        [DataMember]
        public static float cShipSpawnSizeMultiplier = 6;
        #endregion

        #region Ship Settings
        #region Movement
        [DataMember]
        public static float ShipThrustSpeed = 450;

        /// <summary>
        /// This equals the percent speed the ship is reduced for reversing thrust
        /// </summary>
        [DataMember]
        public static int ShipReversePercentage = 50;
        #endregion
        #region Name Tag Colors
        #region AltShipColor
        //Default, Silver, Bronze
        [DataMember]
        public static UnityEngine.Color32 cShipNameTagDefaultColor = new UnityEngine.Color32(245, 178, 92, 255);

        [DataMember]
        public static UnityEngine.Color32 cShipNameTagDefaultSpriteBGColor = new UnityEngine.Color32(88, 88, 88, 127);

        [DataMember]
        public static UnityEngine.Color32 cShipNameTagLeadersSpriteBGColor = new UnityEngine.Color32(0, 0, 0, 127);

        [DataMember]
        public static UnityEngine.Color32 cShipNameTagBackgroundColor = new UnityEngine.Color32(245, 178, 92, 255);

        /// <summary>
        /// Colors by placement, in order: first, second, third.
        /// </summary>
        [DataMember]
        public static UnityEngine.Color32[] cShipNameTagPlacementColor = new UnityEngine.Color32[]
        {
            new UnityEngine.Color32(255,221,0,255), new UnityEngine.Color32(189,189,189,255), new UnityEngine.Color32(169,109,62,255)
        };
        #endregion
        #endregion

        #region Ship Rotation
        // Ship.cs calculates turn speed for client in update and FixedUpdate for server

        [DataMember]
        public static float ShipMaxSpeed = 55;

        // sorta-friction adjusts the amount of inertia the ship has when
        // the forward thrust is not applied.  It is applied to the flat ship
        // position at the same time side-to-side is applied.
        // 1: No Coasting. (perfect friction) ship will stop immediately when forward thrust is released
        // 0: No friction relative to the side-ways position of the ship.  Ship will not stop going straight
        // (space) 0.5: will cause ship to slowly stop rotated forward - checks out.
        [DataMember]
        public static float bShipFriction = .6f;

        #region Ship Turn Speed
        /*
         * ************************************************************************
         * Turn control (may all be defunct now)
         * ************************************************************************
         */

        /// <summary>
        /// This is the degrees the ship rotates when A or D is pressed.
        /// </summary>
        [DataMember]
        public static float ShipRotateDelta = 12.5f;

        ///
        /// <summary>
        /// When the user changes the rotation slider, delta is multiplied by this amount.
        /// This number will max at 2 times per second.
        /// </summary>
        [DataMember]
        public static float cShipRotateSliderFactor = 2f;

        /// <summary>
        /// Shows turn acceleration curve. Also contains max and min turn speeds
        /// </summary>
        [DataMember]
        public static ShipRotation cShipRotationInfo = new ShipRotation
        {
            ShipMaxRotateDelta = 12.5f,
            ShipMinRotateDelta = 6f,
            ShipRotationTimeToMax = 0.15f,
            BezierPoint1 = new Vector2(0, 0),
            BezierPoint2 = new Vector2(.58f, 1)
        };

        #endregion Ship Turn Speed
        #endregion

        /// <summary>
        /// This value determines the rate at which the player's energy regenerates.  The higher
        /// this value is the longer the regen takes
        /// </summary>
        [DataMember]
        public static float bShipRatioOfFireRateToEnergyRegen = 2;

        /// <summary>
        /// This value determines the rate at which the cloned player's energy regenerates.  This is a new twist.
        /// </summary>
        [DataMember]
        public static float bShipRatioOfFireRateToEnergyRegenWhenCloned = 1.5f;

        [DataMember]
        public static int ShipSpawnRadius = 1500;

        /// <summary>
        /// The energy earned and displayed on the server when a ship is destroyed.  If the
        /// energy percent earned for a ship is equal to the value below, then a new power (buff) is given.
        /// </summary>
        [DataMember]
        public static float sShipEnergyEarnedPerKill = 1.0f;

        [DataMember]
        public static float sShipEnergyEarnedPerFreighterDestroyed = 2.0f;

        [DataMember]
        public static float sShipMaxEnergyEarned = 99.0f;

        [DataMember]
        public static string cShipEnergyEarnedFontColor = "b560fe";

        [DataMember]
        public static float cShipEnergyEarnedAddRoundDisplayTime = 3.0f;

        [DataMember]
        public static float ShipBulletSpeed = 85;

        [DataMember]
        public static float ShipBulletLifeSpan = 3;

        /// <summary>
        /// Ship White texture key based on format "Color_Size_Shape"
        /// </summary>
        public const string ShipWhiteTextureKey = "White";

        /// <summary>
        /// This is the start index of ships in the synchronized network array.  This indicates they are
        /// from the server's perspective player controlled ships and AI ships.  There is a spectator start index
        /// for just spectators. The first index is 0.
        /// </summary>
        public const int ShipStartIndex = 0;
        /// <summary>
        /// Never initialized here, so it stays 0 until UpdateConstants assigns it.
        /// </summary>
        public static int ShipsAiStartIndex;
        
        /// <summary>
        /// This defines the start index for ships that are spectator only ships.  Starting index is spectator 0 so
        /// this should be equal to 0 + bMax player and Extra Specs + 1
        /// </summary>
        public static int ShipsSpectatorsOnlyStartIndex = MaxPlayerShips;

        #region Synced Ship Explosions in Variables
        /// <summary>
        /// The following maps are for the configuration of the initial explosions.  One small iosnsue exists.  Changing the name of the explosion
        /// sound does not mean it will work.  The Explosions must be synced between ships on the server and on client
        /// </summary>
        [DataMember]
        public static Dictionary<string, string> ShipExplosionSoundMap = new Dictionary<string, string>
        {
            ["ExplosionBoom"] = "ExplosionComic",
            ["ExplosionConfetti"] = "ExplosionConfetti",
            ["ExplosionGassed"] = "ExplosionGassed",
            ["ExplosionPixel"] = "ExplosionPixel",
            ["ExplosionPow"] = "ExplosionComic",
            ["ExplosionZap"] = "ExplosionComic",
            ["ExplosionLostInSpace"] = "ExplosionLostInSpace",
            ["ExplosionSlots"] = "ExplosionSlots"
        };

        [DataMember]
        public static Dictionary<string, float> cShipExplosionScaleMap = new Dictionary<string, float>
        {
            ["ExplosionLostInSpace"] = 3f
        };

        [DataMember]
        public static float cShipDefaultExplosionSpeed = 0.5f;

        /// <summary>
        /// Empty, so every explosion falls back on cShipDefaultExplosionSpeed.
        /// </summary>
        [DataMember]
        public static Dictionary<string, float> cShipExplosionSpeedMap = new Dictionary<string, float>();

        #region Ship Spawning Animations and Sounds
        [DataMember]
        public static AnimationOptions cShipSpawnAnimation = new AnimationOptions
        {
            Animation = "Electricity",
            Scale = 3,
            Sound = "ShipRespawnSound",
            Speed = 0.8f
        };
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// If true this will make spectating ships instantaneous with no transition
        /// </summary>
        [DataMember]
        public static bool SpectateInstantSwitch = true;

        [DataMember]
        public static float StarCameraSpaceMultiplier = 26f;

        #region User Rankings
        [DataMember]
        public static int cSteamLoginRetries = 240;

        [DataMember]
        public static float cSteamLoginTimeBetweenRetries = 0.1f;
        #endregion User Rankings

        [DataMember]
        public static bool bSubSystemDamageHealthCrystal = false;

        /// <summary>
        /// True if the buff inventory is active. False otherwise
        /// </summary>
        [DataMember]
        public static bool bSubSystemBuffInventory = true;

        /// <summary>
        /// Subsystem that adds Friends Network
        /// </summary>
        [DataMember]
        public static bool cSubSystemFriends = true;

        [DataMember]
        public static bool cSubsystemClashCash = false;

        [DataMember]
        public static bool SubsystemAsteroids = true;

        [DataMember]
        public static bool SubsystemStars = true;

        [DataMember]
        public static bool SubSystemMidground = true;

        [DataMember]
        public static bool SubsystemParallax = true;

        /// <summary>
        /// Subsystem that throttles network messages when the client is overwhelmed.
        /// </summary>
        [DataMember]
        public static bool SubsystemThrottleMsgs = false;

        /// <summary>
        /// Falls back on websockets when webrtc are not making a connection
        /// </summary>
        [DataMember]
        public static bool bSubsystemFallbackOnWebRtcFailure = true;

        /// <summary>
        /// Falls back on websockets when webrtc are not making a connection
        /// </summary>
        [DataMember]
        public static bool cSubsystemRestartWebRtcOnFailure = true;

        /// <summary>
        /// True if the bounty system is active, otherwise false.
        /// </summary>
        [DataMember]
        public static bool bSubSystemBounty = true;

        [DataMember]
        public static bool SyncBubbleActive = true;

        [DataMember]
        public static bool SyncBubbleVersion2 = true;

        [DataMember]
        public static float SyncBubbleRadius = 300;

        /// <summary>
        /// Percent of a full screen the sync bubble moves on every calc.
        /// </summary>
        public static float SyncBubbleRateComputation = 1.0f / 3;

        /// <summary>
        /// Time in seconds within which the client ship will catchup to its server position
        /// </summary>
        public static float SyncBubbleTimeForCatchup = 3.0f;

        #region Animations
        #region Thruster Animations
        /// <summary>
        /// This confines the thruster to rotations within an arc.
        /// </summary>
        [DataMember]
        public static float ThrusterRotationAmount = 20;

        /// <summary>
        /// Any waveform function can be applied to thrusters to make the ship "swaggle" the thrusters.  Like a speed boat.
        /// The thruster rotation amount and the thruster rotation speed will have to be synchronized for this to be
        /// spectacular.  Usually you would want the thruster rotation speed to be 20 times the rotation.
        /// </summary>
        [DataMember]
        public static float ThrusterRotationSpeed = 400;

        /// <summary>
        /// If true with the thrusters rotate back and forth. If false they do not rotate
        /// </summary>
        [DataMember]
        public static bool ThrustersRotate = true;

        /// <summary>
        /// If true then thruster animations can play for moving ships.
        /// </summary>
        [DataMember]
        public static bool ThrusterAnimationsActive = true;

        [DataMember]
        public static float ThrusterSoundPercentFullVolume = 25f;

        /// <summary>
        /// Ion trail type of the larger ion trail behind the thruster.
        /// If you change, also you must change ThrusterIonTrailerOpacity0to1
        /// and the material alpha units in the ThusterIonTrail prefab.  See
        /// comments near there.
        /// </summary>
        [DataMember]
        public static int ThrusterIonTrailType = 1;   //0-4, 3&4 have outer trail

        /// <summary>
        /// this can change the alpha level, it must match the settings
        /// in IonTrailSettings.cs and the material alpha in the prefab ThrusterIonTrail.
        /// This is odd because in the editor in the prefab ("Game > ThrusterIonTrail")
        /// you need a material alpha value like 0.75.  In
        /// Unity, in the Component > Particle System > Renderer, in the Material row,
        /// the 0.75 is displayed as a value of 190.
        /// </summary>
        [DataMember]
        public static float ThrusterIonTrailerOpacity0to1 = 0.5f;

        #endregion
        #endregion

        #region Server Timing
        /// <summary>
        /// How long to wait for these many seconds before the friends login response becomes stale so we will check it again
        /// 60*60 = 3600   60 Minutes * 60 seconds = 1 hour
        /// </summary>
        [DataMember]
        public static float cTimeUntilFriendsLoginStale = 3600f;

        /// <summary>
        /// Max number of Friends for display.
        /// </summary>
        [DataMember]
        public static float cFriendsMaxCount = 200f;

        /// <summary>
        /// How long to wait for these many seconds before requesting all the friends login status and lobby status
        /// </summary>
        [DataMember]
        public static float cTimeUntilFriendsRefreshed = 5f;

        /// <summary>
        /// How long to display an error message, displayed on the screen, for these many seconds
        /// </summary>
        [DataMember]
        public static float cTimeToDisplayError = 5f;

        /// <summary>
        /// Time to wait before unassigning buffs due to red zone arrival
        /// </summary>
        [DataMember]
        public static float sTimeBuffRemovedRedzone = 15f;

        /// <summary>
        /// How long to wait after an error to disconnect the client when it is server side
        /// </summary>
        [DataMember]
        public static float sTimeToDisconnectAfterError = 3.0f;

        /// <summary>
        /// Safe distance outside the red zone for AI to go
        /// </summary>
        [DataMember]
        public static float sAIRedZoneSafeDistance = 75f;

        /// <summary>
        /// Once the game has ended, in the Matchmaker.cs, this is how long to wait from the end until
        /// the lever value is false and everyone has to reconnect n minutes to the lobby.  This had to be longer than characteristics
        /// ended timer
        /// </summary>
        [DataMember]
        public static int sTimeToDeadmanExit = 300;

        /// <summary>
        /// Max time the server can run in a game beyond victory
        /// </summary>
        [DataMember]
        public static int sTimeToDeadmanRecycleServer = 3600;

        [DataMember]
        public static float TimeToGameStart = 3.0f;

        /// <summary>
        /// After one user will wait this many seconds for the others to join so everyone starts at once. If this delay stage
        /// occurs, the "fast start delay" will take effect
        /// </summary>
        [DataMember]
        public static float TimeToGameFastStart = 10.0f;

        /// <summary>
        /// Time to wait for ClashCash info from gmase server
        /// </summary>
        [DataMember]
        public static float cTimeToWaiForClashCashInfo = 15f;

        /// <summary>
        /// Time between normal full ship information sync on network to all clients
        /// </summary>
        [DataMember]
        public static float TimeBetweenAllPosSync = 1.0f / 30;

        /// <summary>
        /// Time client sends its position and key presses to server. This is read in the PhysicsSceneStep method.
        /// </summary>
        [DataMember]
        public static float TimeBetweenClientPosSync = 1.0f / 15;

        /// <summary>
        /// Time between sync messages that determine which asteroids have just died.  They will disappear after this
        /// definition.  This is split f
        /// </summary>
        [DataMember]
        public static float TimeBetweenSyncDeadAsteroids = 0.2f;   // drops msg about asteroids every this many seconds
        [DataMember]
        public static float TimeToSyncDeadAsteroidsForAfterDestruction = 5f;

        /// <summary>
        /// Server Time Between Physics for ship and asteroid movement on the server. This is 1.0 / 50.0;
        /// </summary>
        [DataMember]
        public static float TimeBetweenPhysicsSteps = (float)FPS50;

        /// <summary>
        /// A negative value that marks the setting as unset.
        /// </summary>
        [DataMember]
        public static float TimeBetweenFrames = (-1);

        [DataMember]
        public static float TimeBetweenAsteroidRespawn = 3.0f;
        
        [DataMember]
        public static int TimeBetweenShipRespawn = 5;

        /// <summary>
        /// Seconds a client trusts its own destroy of an object over the server still listing it.
        /// </summary>
        [DataMember]
        public static float MaxLatancy = 2f;
       
        [DataMember]
        public static int TimeToDoomMode = 300;
        
        [DataMember]
        public static int TimeToShowDoomModeCountDown = 10;
        
        [DataMember]
        public static float TimeBetweenAiDebugSends = 1.0f;

        [DataMember]
        public static float TimeBetweenBountySends = 1.3f;


        /// <summary>
        /// cTimeBetweenClientKeepAlive - Client sends empty packet to make sure the connection stays up.  These are NOT used
        /// when WebRTC are running.
        /// </summary>
        [DataMember]
        public static float cTimeBetweenClientKeepAlive = 0.333f;

        /// <summary>
        /// Time between the end of a game and when the server is reset for a new game.
        /// </summary>
        public static float TimeBetweenEndGameAndReset = 15;

        /// <summary>
        /// Time between Sending FPS to the server
        /// </summary>
        public static float TimeBetweenFPSreport = 10;

        /// <summary>
        /// Time between messages that keep the server alive if no network messages are received.  This should never be
        /// sent with WebRTC running.  And it should only be running after the client has disconnected
        /// </summary>
        [DataMember]
        public static float TimeBetweenServerKeepAlive = 2f;

        [DataMember]
        public static float TimeBetweenBuffPickups = 2.5f;

        /// <summary>
        /// Time between refreshing the buffs and crystals
        /// </summary>
        [DataMember]
        public static float TimeBetweenCrystalsBuffsSends = 0.25f;   // How often crystals and buffs updated to server every this many seconds

        /// <summary>
        /// Time between checking for new inputs.  FPS25 = 0.04 = 1/25
        /// </summary>
        [DataMember]
        public static float TimeBetweenInputCheck = (float)FPS25;

        public static float TimeKillAssistsValid = 20.0f;
        
        /// <summary>
        /// Time Between Pings. This is how often the client pings the server when the client is not connected to the network
        /// (and thus not pinging through the network already for position updates).
        /// </summary>
        [DataMember]
        public static float TimeBetweenPings = 2f;  // how often waiting client pings if not connected to server

        /// <summary>
        /// How long a client has to be disconnected before the server disconnects it.  This ensures that a
        /// lost client will reconnect.
        /// </summary>
        [DataMember]
        public static float sTimeBetweenServerDisconnectsDeadClients = 45f;  // how long after a client is unresponsive before we close the connection and clear it

        /// <summary>
        /// This decides how long the server will wait before dropping a client.  For WebRTC, dropping is okay, we use
        /// reconnect very quickly to rebind.  Make this very small.
        /// </summary>
        [DataMember]
        public static float sTimeBetweenServerDisconnectsDeadWebRTCClients = 1.5f;

        /// <summary>
        ///  This is the amount of time to wait before client determines that webrtc connection is dead and needs to reconnect
        /// </summary>
        [DataMember]
        public static float cTimeBetweenClientDisconnectsDeadWebRTC = 1.25f;

        /// <summary>
        /// After this long, after not hearing from the client, we give up on it for real.
        /// </summary>
        [DataMember]
        public static float TimeBetweenClientRealizesItsdisconnected = 45f;  // time to wait until client realizes its disconnected from server

        /// <summary>
        /// How often we send a warning that lag has occurred or resumed.  It will resend if the
        /// status is the same.  If the status is the same, it means the lag hasn't totally disappeared.
        /// </summary>
        [DataMember]
        public static float TimeBetweenLagCounts = 1.0f;

        /// <summary>
        /// How often the player's stats are sent while playing the match.  This contains combined kills, deaths, etc
        /// </summary>
        [DataMember]
        public static float TimeBetweenStatsSends = 0.5f;

        [DataMember]
        public static float TimeBetweenZoneClosureStarts = 5f;

        [DataMember]
        public static float TimeBetweenRedZoneSyncs = 2f;

        [DataMember]
        public static float TimeBetweenZoneChecks = 1.0f;

        /// <summary>
        /// 1/15 is about 0.0667 seconds between zone updates.
        /// </summary>
        [DataMember]
        public static double TimeBetweenZoneMovement = FPS15;  // How often object modifiers for the zone collapsing are assigned

        /// <summary>
        /// Time in seconds to fully charge ship shields when out of a battle
        /// </summary>
        [DataMember]
        public static float TimeToFullyChargeShieldsSeconds = 3.0f;

        /// <summary>
        /// Time in seconds after a ship is out of combat to start shield recharging
        /// </summary>
        [DataMember]
        public static float TimeOutOfCombatToStartShieldRecharge = 5.0f;

        #region AI
        /// <summary>
        /// Min time between AI creation. This is used for synchronization in the lobby.
        /// </summary>
        [DataMember]
        public static float sTimeMinBetweenAIcreation = 0.25f;

        /// <summary>
        /// Max time between AI creation. This is used for synchronization in the lobby.
        /// </summary>
        [DataMember]
        public static float sTimeMaxBetweenAIcreation = 1.25f;
        #endregion
        #endregion

        #region User Interface

        #region Leader Board
        /// <summary>
        /// Indicates the maximum number of leaders displayed in the user interface.
        /// Supported between 1 and 4 at the present time.
        /// </summary>
        [DataMember]
        public static int cUILeadersMaxSize = 3;

        [DataMember]
        public static bool cUILeaderBoardIconsActive = true;
        #endregion
        #region End of Game / Rewarding
        [DataMember]
        public static string UIVictoryMessage = "Congratulations, You Won!";
        #endregion
        #region Energy / Cooldown Bar
        [DataMember]
        public static Color32 UINormalCellColor = new Color32(255, 220, 85, 255);

        [DataMember]
        public static Color32 UIInactiveCellColor = new Color32(230, 230, 230, 255);

        [DataMember]
        public static Color32 UICriticalCellColor = new Color32(255, 147, 147, 255);
        #endregion
        #region Increase Bar Size
        /// <summary>
        /// THIS SPREADS THE CELLS of the energybar by this amount, including scale
        /// </summary>
        [DataMember]
        public static float UIEnergyBarSizeIncrease = 45.0f;
        #endregion

        #region Hyperlinks
        [DataMember]
        public static string URLTimeServer = "https://www.spacegame.example/date";  // Redundant Name but DRY 

        [DataMember]
        public static string URLHelp = "http://www.spacegame.example/help";

        [DataMember]
        public static string URLLegal = "http://www.spacegame.example/privacy";

        [DataMember]
        public static string URLDownload = "http://spacegame.example/files/FinalPilotInstaller.exe";

        [DataMember]
        public static string URLSurvey = "https://forms.gle/SurveyFormId";
        #endregion

        #region Victory Behavior
        /// <summary>
        /// If the ship has no target and took out the last target then go in a random direction for
        /// the amount in seconds.  It will remain facing the space it just destroyed.
        /// </summary>
        [DataMember]
        public static float VelocityConstantModifierForCollisions = 0.2f;
        [DataMember]
        public static float VictoryBehaviorTimerTurn = 5f;

        [DataMember]
        public static float VictoryBehaviorTimerStraight = 1f;
        #endregion

        [DataMember]
        public static float ViewportSizeIncrease = 45.0f;
        #endregion

        [DataMember]
        public static bool ShipUseDualColors = false;
#endregion


        // /////////////////////////////////////////
        // Method follows for integers
        // /////////////////////////////////////////
        public static void UpdateConstants()
        {
            // Recomputes the derived counts and index ranges from the current values, so call it
            // after any of them change, such as after loading new settings. Static field
            // initializers run once in textual order, so values derived from fields declared
            // further down (MaxShips, FreighterStartIndex, AsteroidStartIndex,
            // HealthCrystalStartIndex, BuffStartIndex, MaxSpaceObjects) are computed from zeros
            // until this runs. With the defaults, MaxShips is 60 + 20 + 60 = 140.
            MaxShips = MaxPlayerShips + bMaxExtraSpectators + MaxAiShips;
            // Players and extra spectators share the low ship indices. With the defaults, 60 + 20
            // = 80.
            bMaxPlayersAndExtraSpecShips = MaxPlayerShips + bMaxExtraSpectators;
            // Freighters come right after every ship slot. With the defaults, they start at index
            // 140.
            FreighterStartIndex = MaxShips;
            ShipsSpectatorsOnlyStartIndex = MaxPlayerShips;
            // AI ships follow the player and extra-spectator slots. With the defaults, they start
            // at index 80.
            ShipsAiStartIndex = MaxPlayerShips + bMaxExtraSpectators;

            // MaxFreighters is rebuilt from the per-zone counts and replaces the value of 30, before
            // the indices below are derived from it. The default zone counts 12 + 8 + 5 + 3 sum
            // to 28.
            MaxFreighters = 0;

            // An empty FreighterCountByZone leaves MaxFreighters at 0.
            for (var i = 0; i < FreighterCountByZone.Length; i++)
                MaxFreighters += FreighterCountByZone[i];

            // With the defaults, 140 + 28 = 168.
            AsteroidStartIndex = FreighterStartIndex + MaxFreighters;

            // With the defaults, 168 + 550 = 718.
            HealthCrystalStartIndex = AsteroidStartIndex + MaxAsteroids;

            // MaxCrystals is not recomputed here, so it keeps MaxAsteroids / 4 from when it was
            // initialized or deserialized. With the defaults, 550 / 4 = 137 by integer division,
            // and 718 + 137 = 855.
            BuffStartIndex = HealthCrystalStartIndex + MaxCrystals;

            // The total pool size used for all space objects. With the defaults, 140 + 550 + 137 +
            // 28 + 30 = 885.
            MaxSpaceObjects = MaxShips + MaxAsteroids + MaxCrystals + MaxFreighters + MaxBuffsInSpace;

            // Logs the build names and every derived value, so a client and a server can be
            // compared when their layouts differ.
            LogHandler.LogWarning("GameParameter.UpdateConstants()\nClientVersion: " + GameParameters.ClientVersion + ", PlayFabBuildName: " + GameParameters.PlayFabBuildName +
                $"\n" + $"MaxShips: {MaxShips}\n" + $"MaxPlayerShips: {MaxPlayerShips} MaxAiShips: {MaxAiShips} + bMaxExtraSpectators: {bMaxExtraSpectators}\n" +
                $"ShipStartIndex: {ShipStartIndex}, MaxShip: {MaxShips}\n" +
                $"ShipsSpectatorsOnlyStartIndex: {ShipsSpectatorsOnlyStartIndex}\n" +
                $"FreighterStartIndex: {FreighterStartIndex}, MaxFreighters/MaxBuffs: {MaxFreighters},\n" +
                $"AsteroidStartIndex: {AsteroidStartIndex},  MaxAsteroids: {MaxAsteroids}\n" +
                $"HealthCrystalStartIndex: {HealthCrystalStartIndex}, MaxCrystals: {MaxCrystals}\n" +
                $"BuffStartIndex: {BuffStartIndex}, MaxBuffsInSpace: {MaxBuffsInSpace}\n" +
                $"MaxSpaceObjects {MaxSpaceObjects} ");
        }


        /// <summary>
        /// Converts this object to an indented json string using the Newtonsoft Json.NET library. Used for debugging.
        /// </summary>
        /// <returns>json string</returns>
        public string Serialize()
        {
            // Loops back to an object already being written are skipped rather than throwing.
            var settings = new JsonSerializerSettings {ReferenceLoopHandling = ReferenceLoopHandling.Ignore};
            // The serializer works on instance members. Every setting here is static, so what this
            // returns depends on how the serializer treats static fields marked with DataMember.
            return JsonConvert.SerializeObject(this, Formatting.Indented, settings);
        }

        /// <summary>
        /// Parses a json string as GameParameters using the Newtonsoft Json.NET library - https://www.newtonsoft.com
        /// </summary>
        public static void Deserialize(string jsonString)
        {
            // The result is discarded. Any settings this applies have to be written into the
            // static fields during deserialization, because the new instance itself is never kept.
            JsonConvert.DeserializeObject<GameParameters>(jsonString);
        }
    }
}
