/*
 * Drives one ship on the client, both its look and its local behaviour. Awake caches components
 * and applies a placeholder look. Start builds the floating name and health tags and finds the HUD
 * elements. Each frame, Update applies cosmetics once display info arrives and animates cloak,
 * clone and bounty marker. FixedUpdate regenerates energy, refreshes the HUD, plays edge-triggered
 * sounds, syncs buff visuals and finally calls SpaceObjectUpdate. Buff state is read through
 * Buff.IsBuffSlotted by SpaceObjectId, and a clone buff mirrors every visual onto ClonedShipInfo.
 * Collision handling, simple AI commands and static id-range checks complete the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Ship : SpaceObject
{
    /// <summary>
    /// Filled in Awake from AssetLabeler's ship type keys; shipType indexes into it, so every
    /// ionTrailPresets array must have the same length, which SetTrailPreset asserts.
    /// </summary>
    public string[] shipTypes;
    /// <summary>
    /// Child that carries the main sprite; PositionCloneShips moves it left of centre while the
    /// clone buff is active and back to x = 0 otherwise.
    /// </summary>
    public GameObject MainShip;
    private float TimeShieldRechargeStarted;
    public bool ShieldIsRecharging = false;
    public Image healthBar;
    public Image shieldBar;
    public Image boostBar;
    [HideInInspector] public GameObject EnergyBar;
    public Transform NametagPosition;
    public GameObject NametagPrefab;
    public Transform HealthTagPosition;
    public GameObject HealthTagPrefab;
    /// <summary>
    /// Nametag component of HealthTagParentGameObject, fetched lazily in LateUpdate the first time
    /// the health tag is shown.
    /// </summary>
    private Nametag HealthTag;
    private Text healthText;
    public float LastTimeShot = -1;
    /// <summary>
    /// Local mirror of whether BuffClone is slotted; Update flips it and ClonedShip's active state
    /// together whenever they differ, and firing, obstacle rays, energy regen and thruster rotation
    /// all read it.
    /// </summary>
    private bool hasCloneBuff;
    private Image healthOutline;
    /// <summary>
    /// Outline color captured in Start, restored by FixedUpdate when the value rises back above 15.
    /// </summary>
    private Color healthOutlineColor;
    private Text shieldText;
    private Text boostText;
    private Image shieldOutline;
    private Color shieldOutlineColor;
    /// <summary>
    /// Last ship opacity written by SetCloakColors; child sprites whose alpha equals 1 or this
    /// value are treated as cloakable on the next call, so it must stay in step with what was
    /// actually written.
    /// </summary>
    public float OpacityPercent = 1;
    /// <summary>
    /// Opacity handed to the nametag each LateUpdate and to nametag sprites in SetCloakColors.
    /// </summary>
    public float NametagOpacity = 1;
    /// <summary>
    /// Throttles VictoryBehavior to one command per GameParameters.TimeBetweenInputCheck.
    /// </summary>
    private float TimeForNextAIPacket = 0f;
    /// <summary>
    /// Health tag text is rebuilt at most once per second of fixed time.
    /// </summary>
    private float TimeForNextHealthTagUpdate = 0f;
    private enum MovementState
    {
        Wander = 0,
        Alert = 1,
        Attack = 2
    }
    /// <summary>
    /// Rotate compares each new direction with this one to decide whether timeRotating keeps
    /// accumulating or restarts at 0.
    /// </summary>
    private RotationDirection currentRotationDirection = RotationDirection.None;
    /// <summary>
    /// Set by FireOneBullet to unscaled time plus SecondsBetweenValidFire; ResetFireTimer clears it
    /// so the next shot is allowed at once.
    /// </summary>
    public float TimeForNextFire = 0f;
    public GameObject bulletPrefab; //prefab of bullet
    public GameObject shipTip; //Gameoject for the end of the ships nosecone for shooting
    public GameObject mapMarker;
    public GameObject radarMarker;
    public GameObject BountyMarker;
    /// <summary>
    /// ionTrailPresets is indexed by shipType; SetTrailPreset activates exactly one entry when
    /// ThrusterIonTrailType is 1 and falls back to index 0 for an out-of-range type.
    /// </summary>
    [Header("MustBeSameOrderAndSizeAsAssetLaberShipTypes")]
    public GameObject[] ionTrailPresets;
    /// <summary>
    /// Generic trail used when ThrusterIonTrailType is not 1; SetIonTrailerOpacity also switches it
    /// on briefly while editing trail materials.
    /// </summary>
    public GameObject ThrusterIonTrail;
    /// <summary>
    /// Built lazily by SetIonTrailerOpacity from this ship's active TrailRenderers plus all of
    /// ClonedShip's, including inactive ones; ShipCosmeticSetup nulls it to force a rebuild.
    /// ResetShipMovementAndTrail iterates it directly, so it relies on Awake having built it
    /// through SetTrailPreset.
    /// </summary>
    TrailRenderer[] IonTrailRenders;
    /// <summary>
    /// Index into shipTypes: Awake sets 0, ShipCosmeticSetup sets it from ShipTypeKey, and an
    /// unknown key or out-of-range value is reset to 0.
    /// </summary>
    public int shipType;
    public SpriteRenderer myRenderer;
    public GameObject myShieldObject;
    public SpriteRenderer myShieldRenderer;
    public GameObject thrustObj;
    public AudioSource myThrustAS;
    public AudioSource myRedZoneAS;
    /// <summary>
    /// FixedUpdate copies SpaceObjectId into it every physics step.
    /// </summary>
    public new int MyId; // overrides space object ID in debug builds in inktector

    //Regular State information
    protected float TimeOfNextAction;
    protected int currentAction;
    protected int fireShotsWaiting = 0;
    private bool ShipCosmeticsInitialized = false; // if we haven't recieved our cosmetic display info this will be false, once we've applied it, it will be set to true
    /// <summary>
    /// Member names must match ShipIonTrailKey exactly, because Update converts the key with
    /// Enum.Parse, which throws on an unknown name.
    /// </summary>
    public enum IonTextures
    {
        IonColorWhite,
        IonColorYellow,
        IonColorOrange,
        IonColorRed,
        IonColorPink,
        IonColorPurple,
        IonColorLightBlue,
        IonColorDarkGreen,
        IonColorBlue,
        IonColorLightGreen,
        IonColorRainbow,
        IonColorLemonLime,
        IonColorMidnightLapis,
        IonColorNoir,
        IonColorPatriot,
        IonColorSunset,
        IonColorCottonCandy
    }

    /// <summary>
    /// ShipBoosterKey is parsed into this enum; with a single member, any other key throws, and the
    /// resulting int becomes the animators' "boostType".
    /// </summary>
    public enum BoostTypes
    {
        DefaultBoost
    }

    public enum ExplosionTypes
    {
        ExplosionDetonation,
        ExplosionFirecracker,
        ExplosionHalo,
        ExplosionStarborn,
        ExplosionStriker,
        ExplosionSkull,
        ExplosionZap,
        ExplosionTooSlow,
        ExplosionPow,
        ExplosionPixel,
        ExplosionOuch,
        ExplosionKO,
        ExplosionLostInSpace,
        ExplosionGassed,
        ExplosionBoom,
        ExplosionConfetti,
        ExplosionByeBye,
        ExplosionPopstar,
        ExplosionRadial,
        ExplosionRainbowStar,
        ExplosionSlots,
        ExplosionThunder
    }
    // 0 = not noticed missing, 1 = noticed missing, 2 = received
    private int DebugOUtputMissingCosmeticsStep;
    public int killer;
    private bool turnAwayCollide;

    /// <summary>
    /// Explicit values matter because ThrustType, the int sent to the animators' "thrustType"
    /// parameter, is the enum value parsed from ShipThrusterKey.
    /// </summary>
    public enum ThrustTypes
    {
        ThrusterPulseBlue = 0,
        ThrusterPulseRed = 1,
        ThrusterPulseYellow = 2,
        ThrusterSputter = 3,
        ThrusterMagma = 4,
        ThrusterLustrous = 5,
        ThrusterFuze = 6,
        ThrusterEquinox = 7,
        ThrusterHighlighter = 8,
        ThrusterPropane = 9,
        ThrusterRadioactive = 10,
        ThrusterStatic = 11,
        ThrusterVernier = 12
    }

    /// <summary>
    /// The parsed value becomes BulletType, which each spawned bullet's Animator receives as its
    /// "BulletType" integer.
    /// </summary>
    public enum BulletTypes
    {
        Bullet = 0,
        BulletArrowhead = 1,
        BulletBluebolt = 2,
        BulletFlicker = 3,
        BulletInferno = 4,
        BulletSparkler = 5,
        BulletToxic = 6,
        BulletAfterglow = 7,
        BulletIced = 8,
        BulletOrdnance = 9,
        BulletPinpoint = 10,
        BulletSunflare = 11
    }

    /// <summary>
    /// Stays 0 until ShipCosmeticSetup parses the bullet key, so early shots use the first bullet
    /// animation.
    /// </summary>
    private int BulletType;
    /// <summary>
    /// The fire rate buff shortens the base interval by a percentage, e.g. base 0.5 s with a 20
    /// percent increase gives 0.5 × 0.8 = 0.4 s. FixedUpdate also uses this value to pace energy
    /// regeneration, so the buff speeds both.
    /// </summary>
    public float SecondsBetweenValidFire
    {
        get
        {
            var timeInSeconds = GameParameters.SecondsBetweenValidFire;
            if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffFireRate))
            {
                timeInSeconds *= ((100f - GameParameters.BuffFireRatePercentIncrease) / 100f);
            }
            return timeInSeconds;
        }
    }

    public Texture2D SwapTexture;
    public Material MyMat;
    /// <summary>
    /// Looked up in gameController.ShipDisplayInfos by SpaceObjectId; it can be null until the
    /// server's cosmetic info arrives, which is why Update keeps re-reading it.
    /// </summary>
    public ShipTemplate myDisplayInfo = null;
    /// <summary>
    /// Second ship body shown only while BuffClone is slotted; ClonedShipInfo holds its renderers,
    /// animators and wing transforms, and most visual changes here are written to both.
    /// </summary>
    public GameObject ClonedShip;
    public ShipGameObjectInfo ClonedShipInfo;

    // cached info from AssetLabeler class
    public ShieldOffsetLabelerClass myShieldOffset = null;
    /// <summary>
    /// Null means not yet looked up; Update caches the AssetLabeler value or falls back to 6.8.
    /// </summary>
    private float? myThrusterYoffset = null;
    /// <summary>
    /// Set when a cloak fade starts and cleared whenever the cloak ends or is removed.
    /// </summary>
    private float LastCloakCheckTime;
    /// <summary>
    /// Unscaled time of the next bounty marker toggle, giving a 0.1 s blink.
    /// </summary>
    private float TimeNextBountyBlink;
    /// <summary>
    /// Instantiated unparented in Start, so LateUpdate must move it each frame and OnDestroy must
    /// destroy it.
    /// </summary>
    private GameObject nameTagParentGameObject;
    private Nametag nameTagParent;
    private GameObject HealthTagParentGameObject;
    /// <summary>
    /// Together with LastSpaceObjectIdWeHit this debounces collisions: a repeat contact with the
    /// same object within 1.5 s is ignored.
    /// </summary>
    private float LastTimeCollided;
    private int LastSpaceObjectIdWeHit;
    /// <summary>
    /// Seconds spent turning in one direction, capped at ShipRotationTimeToMax; CubicBezier turns
    /// it into the rotation speed.
    /// </summary>
    private float timeRotating = 0;
    private float shipName;
    /// <summary>
    /// TargetInSight only reports true when the forward ship ray hits this object.
    /// </summary>
    public SpaceObject MyTarget;
    public SpaceObject MyPreviousTarget;
    /// <summary>
    /// Layer masks are filled in Awake from the "Asteroids" and "Players" layer names and used by
    /// the obstacle and sight rays.
    /// </summary>
    [HideInInspector] public LayerMask AsteroidMask;
    [HideInInspector] public LayerMask ShipMask;
    int AvoidCollisionDirection = 0; // 0 for not avoiding anything, 1 for moving left, and 2 for moving right
    /// <summary>
    /// The wing transforms are extra ray origins in DetectObstacle, so the ship's full width is
    /// checked, not just its centre line.
    /// </summary>
    public Transform LeftWing;
    public Transform RightWing;
    [HideInInspector] public float ReflexTimer;
    [HideInInspector] public bool SawTargetLastFrame;
    [HideInInspector] public float EvasionTimer;
    [HideInInspector] public int EvasiveManeuver;

    /// <summary>
    /// Built in Start with this ship as its subject.
    /// </summary>
    private AiStateMachineHandler Brain;
    /// <summary>
    /// Set by each sound helper together with MadeASoundTimer (now plus AITimeShipHeardAfterNoise);
    /// FixedUpdate clears it once that time passes.
    /// </summary>
    [HideInInspector] public bool MadeASound;
    public float MadeASoundTimer;
    public float TimeLastBuffCollected;// Time when a buff was last taken
    /// <summary>
    /// Slot array rebuilt by ResetBuffs to MaxBuffsPerShip entries of none; the instance
    /// IsBuffSlotted scans it.
    /// </summary>
    public Buff.BuffType[] Buffs;
    /// <summary>
    /// Buffs carried but not necessarily slotted; AddBufToInventory keeps it free of duplicates.
    /// </summary>
    public List<Buff.BuffType> BuffInventory;
    /// <summary>
    /// ResetBuffs sets this to -1.
    /// </summary>
    public int NextBuffSlot;
    /// <summary>
    /// Edge flag so the freighter alert plays once per approach.
    /// </summary>
    bool HasPlayedFreighterAlert = false;
    /// <summary>
    /// Child tint that only the local player's ship keeps active.
    /// </summary>
    public GameObject ZoneFilter;

    public GameObject ThrustAnim;
    /// <summary>
    /// Edge flag so the shield-break sound plays once per depletion and the regen sound once per
    /// recovery.
    /// </summary>
    private bool ShieldBreakSoundPlayed = false;
    private SpriteRenderer RadarMarkerSprite;
    /// <summary>
    /// True while the buffed shield sprite is shown, so the swap runs once per change and not every
    /// step.
    /// </summary>
    private bool ShieldSpriteSwapped;
    private float VictoryBehaviorTimer;
    private bool VictoryBehaviorTurnRight;
    [HideInInspector] public bool Victory;
    private bool VictoryBehaviorTurning;
    private bool VictoryBehaviorAlternator;
    private float VictoryBehaviorAngle;
    /// <summary>
    /// Counts down from CloakInfo.RechargeTime after RemoveCloak; its ratio to that time drives the
    /// fade from full opacity back to cloaked.
    /// </summary>
    private float CloakTimer;
    /// <summary>
    /// Thruster z angle captured in Awake; ThrustRotate swings around it by up to
    /// ThrusterRotationAmount and eases back to it.
    /// </summary>
    private float ThrusterDefaultRotation;
    /// <summary>
    /// Random animation index from Awake until ShipCosmeticSetup replaces it with the parsed
    /// thruster key.
    /// </summary>
    private int ThrustType;
    private int BoostType;
    private Animator ThrustAnimator;
    /// <summary>
    /// Boost animator of the main ship; the clone's own is in ClonedShipInfo.BoostAnimator, and
    /// both are set by SetBoostAnimator every frame.
    /// </summary>
    [SerializeField]
    private Animator BoostAnimator;
    private Animator BulletAnimator;
    /// <summary>
    /// Thrust buff visuals swap between BuffThrusterAnimScale and this recorded starting scale,
    /// once per change.
    /// </summary>
    private bool ThrustScaleIncreased = false;
    private Vector2 ThrustStartingScale;
    /// <summary>
    /// Armed when energy exceeds 2 and consumed when energy hits 0, so the depletion sound cannot
    /// repeat while energy hovers near empty.
    /// </summary>
    private bool PlayEnergyDepleteSfx = false;
    IonTextures IonTextureSelection;
    //Thruster selection
    [HideInInspector] public ObjectControlCommand AIocc;
    private ThrustTypes ThrustSelection;
    ExplosionTypes ExplosionSelection;
    BulletTypes BulletSelection;
    /// <summary>
    /// Fixed time of the last red zone check by the local player's ship.
    /// </summary>
    private float TimeLastZoneCheck;
    /// <summary>
    /// Reset to 0 in Awake.
    /// </summary>
    public float TimeSpentOutsideMap= 0f;
    /// <summary>
    /// Fixed time of the last +1 energy tick.
    /// </summary>
    private float TimeLastEnergyRegen = 0f;

    /// <summary>
    /// Resets all runtime state and applies a placeholder look: ship type 0, a random skin and
    /// random thrust and boost animation indices. ShipCosmeticSetup replaces these once the
    /// server's display info arrives.
    /// </summary>
    void Awake()
    {
        myType = SpaceObjectType.Ship;
        LogHandler.Log($"Ship {SpaceObjectId} Awake");
        base.SpaceObjectAwake();
        myShieldOffset = null;
        hasCloneBuff = false;
        ShipIsAIControlled = false;
        HasSpectator = false;
        ShieldIsRecharging = false;
        TimeOfLastCombat = 0;
        TimeLastEnergyRegen = 0;
        TimeSpentOutsideMap = 0f;
        TimeLastZoneCheck = 0f;
        TimeLastBuffCollected = 0;
        shieldBar = null;
        healthBar = null;
        boostBar = null;
        warningTextObj = null;
        AvoidCollisionDirection = 0;
        DebugInfo = string.Empty;
        HealthTag = null;
        nameTagParent = null;
        ShieldBreakSoundPlayed = false;
        EvasionTimer = 0;
        ShipCosmeticsInitialized = false;
        // Allocates Buffs and BuffInventory before anything below can query them.
        ResetBuffs();
        // The clone starts hidden to match hasCloneBuff = false; Update reveals it when BuffClone
        // is slotted.
        ClonedShip.SetActive(false);
        Weapon = ObjectControlCommand.WeaponSelectedEnum.SingleShot;
        // Must be set before shipTypes[shipType] is read below and before SetTrailPreset compares
        // lengths.
        shipTypes = AssetLabeler.instance.GetAllShipTypeKeys(); // this stays the same per client

        destructible = true;
        gameObject.tag = "Player";
        myRB = GetComponent<Rigidbody2D>();
        myAS = GetComponent<AudioSource>();
        // A spatialBlend of 1 makes these sources fully 3D, so ship sounds fade with distance from
        // the listener.
        myAS.spatialBlend = 1;
        myThrustAS = thrustObj.GetComponent<AudioSource>();
        myThrustAS.spatialBlend = 1;
        myThrustAS.clip = SoundsLibrary.Instance.ShipThrustSound;
        myRenderer = MainShip.GetComponent<SpriteRenderer>();
        if (myShieldObject != null)
        {
            myShieldRenderer = myShieldObject.GetComponent<SpriteRenderer>();
        }
        if (ClonedShipInfo.myShieldObject != null)
        {
            ClonedShipInfo.myShieldRenderer = ClonedShipInfo.myShieldObject.GetComponent<SpriteRenderer>();
        }
        TimeForNextFire = 0f;

        ThrustAnimator = ThrustAnim.GetComponent<Animator>();
        ClonedShipInfo.ThrustAnimator = ClonedShipInfo.ThrustAnim.GetComponent<Animator>();

        BulletAnimator = bulletPrefab.GetComponent<Animator>();

        shipType = 0;
        LogHandler.Log($"Ship {SpaceObjectId} Awake and set to shipType {shipType} {shipTypes[shipType]}");
        // Chained assignment gives the main and clone renderers the same sprite.
        ClonedShipInfo.renderer.sprite = myRenderer.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[shipTypes[shipType]];
        ClonedShipInfo.myShieldRenderer.sprite = myShieldRenderer.sprite = AssetLabeler.instance.ShieldSpriteLabelsDict[shipTypes[shipType]];
        // SetTrailPreset ends by calling SetIonTrailerOpacity, which builds the IonTrailRenders
        // cache that later code iterates.
        SetTrailPreset(shipType);

        mapMarker.GetComponent<SpriteRenderer>().sprite = AssetLabeler.instance.ShipSpriteLabelsDict[shipTypes[shipType]];

        //set ship random skin
        int skinIndex = UnityEngine.Random.Range(0, AssetLabeler.instance.AllShipTextures.Length);
        // The integer Range excludes its maximum, so skinIndex is a valid index into
        // AllShipTextures; the material is copied so changing "Skin" affects only this ship and
        // its clone.
        Material material = new Material(myRenderer.material);
        material.SetTexture("Skin", AssetLabeler.instance.ShipTextureLabelsDict[AssetLabeler.instance.AllShipTextures[skinIndex].TextureLabelsKey]);
        ClonedShipInfo.renderer.material = myRenderer.material = material;

        RadarMarkerSprite = radarMarker.GetComponent<SpriteRenderer>();
        RadarMarkerSprite.color = GameParameters.RadarColorShip;

        // Random indices in [0, Length) of the icon arrays, shown until display info gives the
        // real choice.
        ThrustType = UnityEngine.Random.Range(0, AssetLabeler.instance.AllThrustIconSprites.Length);
        BoostType = UnityEngine.Random.Range(0, AssetLabeler.instance.AllBoostIconSprites.Length);

        // Recorded before any thruster rotation so ThrustRotate has a fixed centre.
        ThrusterDefaultRotation = ThrustAnim.transform.localEulerAngles.z;

        AsteroidMask = LayerMask.GetMask("Asteroids");
        ShipMask = LayerMask.GetMask("Players");

        // Kept so the thrust buff's enlarged scale can be undone exactly.
        ThrustStartingScale = ThrustAnim.transform.localScale;
    }
    /// <summary>
    /// Runs after Awake: restores stats, decides AI control, prepares tags and HUD references, and
    /// for the local player updates persistent game data. It ends with SpawnStart once everything
    /// is ready.
    /// </summary>
    private void Start()
    {
        SpaceObjectStart();
        ResetHealth();
        ResetShield();
        ResetEnergy();
        ResetEarnedEnergy();
        PositionCloneShips();

        //Determine if AI or player
        if (IsShipAI(SpaceObjectId))
        {
            // AI status comes purely from the id range checked by IsShipAI.
            ShipIsAIControlled = true;
        }
        if (IsOneAndOnlyPlayerShip)
        {
            RadarMarkerSprite.enabled = false; // hide own radar marker for player;
        }
        // remove the zone filter if it's not the local player
        if (SpaceObjectId != gameController.PlayerShipID)
        {
            // Looked up by child name when the reference was not assigned; only the local player
            // keeps the zone tint visible.
            if (ZoneFilter == null)
            {
                ZoneFilter = transform.Find("ZoneBuffTint").gameObject;
            }
            ZoneFilter.SetActive(false);
            if (ClonedShipInfo.ZoneFilter != null)
            {
                ClonedShipInfo.ZoneFilter.SetActive(false);
            }
        }
        // One parameter drives both the shared physics material's friction and the body's linear
        // drag.
        myRB.sharedMaterial.friction = GameParameters.bShipFriction;
        myRB.drag = GameParameters.bShipFriction;


        // An absolute fixed time, so ships that start after three seconds of play get no initial
        // delay.
        TimeOfNextAction = 3; //Start by forcing ships to wander for three seconds
        if (name == null)
        {
            LogHandler.LogError("Ship Name was null");
            name = string.Empty;
        }

        if (warningTextObj != null)
        {
            warningTextObj.SetActive(false);
        }
        UIHandler.instance.LoadingUI(false);



        // Appends the id to the object name, e.g. "Ship" and id 7 give "Ship7", after the null
        // guard above.
        name += SpaceObjectId;

        if (shipTip == null)
        {
            LogHandler.LogError("Unable to find our ships nose " + name);
        }

        // generate nametag

        nameTagParentGameObject = Instantiate(NametagPrefab, NametagPosition.position, Quaternion.identity);
        // Both tags are created at world positions with no parent, so they do not inherit the
        // ship's rotation; the health tag stays hidden until requested.
        HealthTagParentGameObject = Instantiate(HealthTagPrefab, HealthTagPosition.position, Quaternion.identity);
        HealthTagParentGameObject.SetActive(false); // deactivated by default, can be turned on reactively by server request

        Brain = new AiStateMachineHandler(this);
        // May still be null here; Update keeps retrying until the cosmetic info exists.
        myDisplayInfo = gameController.ShipDisplayInfos[SpaceObjectId];

        // HUD elements are scene-wide and found by name, so every ship holds the same references,
        // but only the camera-followed ship writes to them in FixedUpdate.
        GameObject map_marker = GameObject.Find("map_marker");
        GameObject HealthBarText = GameObject.Find("HealthBarText");
        if (HealthBarText != null)
        {
            healthText = HealthBarText.GetComponent<Text>();
        }

        GameObject ShieldBarText = GameObject.Find("ShieldBarText");
        if (ShieldBarText != null)
        {
            shieldText = ShieldBarText.GetComponent<Text>();
        }

        GameObject HealthBarOutline = GameObject.Find("HealthBarOutline");
        if (HealthBarOutline != null)
        {
            healthOutline = HealthBarOutline.GetComponent<Image>();
        }

        GameObject ShieldBarOutline = GameObject.Find("ShieldBarOutline");
        if (ShieldBarOutline != null)
        {
            shieldOutline = ShieldBarOutline.GetComponent<Image>();
        }

        // Missing HUD parts are reported only when the UI is active, so headless or UI-less runs
        // stay quiet.
        if (healthText == null || shieldText == null || healthOutline == null || shieldOutline == null)
        {
            if (UIHandler.UiActive)
            {
                LogHandler.LogError($"Ship components missing {SpaceObjectId}");
            }
        }

        if (healthOutline != null)
        {
            healthOutlineColor = healthOutline.color;
        }

        if (shieldOutline != null)
        {
            shieldOutlineColor = shieldOutline.color;
        }

        if (map_marker != null)
        {
            map_marker.SetActive(false);
        }


        // Only the local player's ship counts the game, enters respawn mode and may show the
        // instructions prompt.
        if (IsOneAndOnlyPlayerShip)
        {
            bool ShowInstructions = true;
            PersistentData.TotalGamesPlayed++;
            PersistentData.ThePlayerStatus = PersistentData.PlayerStatus.RespawnMode;
            LogHandler.LogWarning($"PersistentData.ThePlayerStatus  {PersistentData.ThePlayerStatus}");

            if (ControlCenter.IsPlayerLoggedIn)
            {
                ControlCenter.instance.SaveCustomizationForClient();

                // Logged-in players stop seeing instructions after playing more than
                // cMaxGamesPlayedForInstructions games; guests always see them.
                if (PersistentData.TotalGamesPlayed > GameParameters.cMaxGamesPlayedForInstructions)
                {
                    ShowInstructions = false;
                }
            }
            else
            {
                LogHandler.Assert(ControlCenter.CanPlayerLogIn == false, $"Player {SpaceObjectId} isn't logged in when we get their ship setup. their friendf button info won't be set in avatarurl");
            }
            if (ShowInstructions)
            {
                BroadcastText.instance.DisplayBroadcast("Click the ? Icon for Game Instructions", 3);
            }
        }

        // Called last so spawning sees initialized stats, tags and references.
        SpawnStart();
    }

    /// <summary>
    /// Per rendered frame: applies animator types and offsets, shield offset and boost visibility,
    /// applies cosmetics once, then animates cloak, clone and bounty marker. While display info is
    /// missing, the early return below skips all of the cloak, clone and bounty work.
    /// </summary>
    void Update()
    {
        // The animator's integer is compared first so the offset logic runs only when the thrust
        // type changes.
        if (ThrustAnimator != null && ThrustAnimator.isActiveAndEnabled && ThrustAnimator.GetInteger("thrustType") != ThrustType)
        {
            ThrustAnimator.SetInteger("thrustType", ThrustType);
            if (myDisplayInfo != null && myDisplayInfo.ShipTypeKey != null)
            {
                // Looked up once per ship and cached; a missing key falls back to 6.8.
                if (myThrusterYoffset == null)
                {
                    if (AssetLabeler.instance.GameThrusterOffset.ContainsKey(myDisplayInfo.ShipTypeKey))
                    {
                        myThrusterYoffset = AssetLabeler.instance.GameThrusterOffset[myDisplayInfo.ShipTypeKey];
                    }
                    else
                    {
                        LogHandler.Assert(false, $"No selection made for thruster offset {shipType}, setting to default value.");
                        myThrusterYoffset = 6.8f;
                    }
                }
            }
            else
            {
                LogHandler.LogWarning($"Ship MyDisplayInfo " +
                                      $"{(myDisplayInfo == null ? "null" : "")}" +
                                      $" or ShipTypeKey {(myDisplayInfo?.ShipTypeKey == null ? "null" : "")}" +
                                      $" null for ship {SpaceObjectId} shiptype {shipType}");
            }
            // The ?? fallback still positions the thruster when display info was unavailable.
            ThrustAnim.transform.localPosition = new Vector3(0, myThrusterYoffset ?? 6.8f, 0);
        }
        // we have to test for shield here because it might activate any time due to the shield buff
        if (myShieldObject != null && myShieldObject.activeInHierarchy && myDisplayInfo != null && !String.IsNullOrEmpty(myDisplayInfo.ShipTypeKey))
        {
            // A zero placeholder is stored when AssetLabeler has no entry, so the lookup is not
            // repeated every frame.
            if (myShieldOffset == null)
            {
                myShieldOffset = new ShieldOffsetLabelerClass { buffedOffset = Vector2.zero, regularOffset = Vector2.zero, ShipTypeKey = String.Empty };
                // cache this value so we don't have a doctionary lookup for it every single frame.
                if (AssetLabeler.instance.GameShieldffsets.ContainsKey(myDisplayInfo.ShipTypeKey))
                {
                    LogHandler.LogWarning("Found shield offset for " + myDisplayInfo.ShipTypeKey);
                    myShieldOffset = AssetLabeler.instance.GameShieldffsets[myDisplayInfo.ShipTypeKey];
                }
            }
            // The shield buff enlarges the shield sprite, so it uses a different offset; the clone
            // gets the same offset.
            Vector2 offset = Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffShieldIncrease) ? myShieldOffset.buffedOffset : myShieldOffset.regularOffset;
            myShieldObject.transform.localPosition = offset;
            if (ClonedShipInfo != null && ClonedShipInfo.myShieldObject != null && ClonedShipInfo.myShieldObject.activeInHierarchy)
            {
                ClonedShipInfo.myShieldObject.transform.localPosition = offset;
            }
        }

//Set everything up
        SetBoostAnimator(BoostAnimator); // both normal and cloned boosting
        SetBoostAnimator(ClonedShipInfo.BoostAnimator);
        // The clone thruster follows the same rule but is not cached, looking up the offset each
        // time its type changes.
        if (ClonedShipInfo.ThrustAnimator != null && ClonedShipInfo.ThrustAnimator.isActiveAndEnabled && ClonedShipInfo.ThrustAnimator.GetInteger("thrustType") != ThrustType)
        {
            ClonedShipInfo.ThrustAnimator.SetInteger("thrustType", ThrustType);
            float offset;
            if (AssetLabeler.instance.GameThrusterOffset.ContainsKey(myDisplayInfo.ShipTypeKey))
            {
                offset = AssetLabeler.instance.GameThrusterOffset[myDisplayInfo.ShipTypeKey];
            }
            else
            {
                LogHandler.LogError("No selection made for thruster offset, setting to default value.");
                offset = 6.8f;//default
            }
            ClonedShipInfo.ThrustAnim.transform.localPosition = new Vector3(0, offset, 0);
        }
        if (!ShipCosmeticsInitialized) // if we haven't recieved our cosmetic display info this will be false, once we've applied it, it will be set to true
        {
            // Re-read every frame until the server has provided it.
            myDisplayInfo = gameController.ShipDisplayInfos[SpaceObjectId];
            if (myDisplayInfo == null)
            {
                // The step value makes the missing and received messages each log only once per
                // ship.
                if (DebugOUtputMissingCosmeticsStep == 0)
                {
                    DebugOUtputMissingCosmeticsStep = 1;
                    LogHandler.Log($"Ship missing cosmetic info {SpaceObjectId} not received yet? ");
                }
                return; // not setup yet
            }
            if (DebugOUtputMissingCosmeticsStep == 1)
            {
                DebugOUtputMissingCosmeticsStep = 2;
                LogHandler.Log($"Ship got cosmetic info for {SpaceObjectId}");
            }
            // When the trail key equals the skin key, the trail reuses the skin texture in
            // ShipCosmeticSetup and is not an IonTextures name; otherwise Enum.Parse throws on an
            // unknown key.
            if (myDisplayInfo.ShipIonTrailKey != myDisplayInfo.ShipSkinKey)
            {
                IonTextureSelection = (IonTextures)Enum.Parse(typeof(IonTextures), myDisplayInfo.ShipIonTrailKey);
            }
            // ShipCosmeticSetup marks cosmetics done on success or on a missing sprite entry, but
            // not on an empty type key, in which case this runs again next frame.
            ShipCosmeticSetup();
            // Tints the trail with the ship renderer's current color.
            SetTrailColor(myRenderer.color);
        }
        // While cloaked, the ship fades from full opacity to its cloaked opacity over
        // CloakInfo.RechargeTime after each RemoveCloak.
        if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffCloak))
        {
            // The local player sees its own ship at SelfOpacity, and everyone else at the general
            // cloak Opacity.
            float cloackOpacityPercent = IsOneAndOnlyPlayerShip ? GameParameters.CloakInfo.SelfOpacity : GameParameters.CloakInfo.Opacity;
            // Keeps updating while the timer runs or the alpha has not yet reached the target.
            if (CloakTimer > 0 || !Mathf.Approximately(myRenderer.color.a, cloackOpacityPercent))
            {
                if (LastCloakCheckTime == 0)
                {
                    LastCloakCheckTime = Time.unscaledTime;
                }
                // about so the player can't cloak and decloak instantly
                var cloackOpacityPercentC = Mathf.Clamp(CloakTimer / GameParameters.CloakInfo.RechargeTime, 0, 1);
                // With RechargeTime 2 and CloakTimer 1, the ratio is 0.5 and the ship sits halfway
                // between cloaked and opaque; once the timer passes 0, the clamp gives 0 and full
                // cloak.
                SetCloakColors(cloackOpacityPercentC);
                CloakTimer -= Time.deltaTime;
            }
        }
        else
        {
            // Uncloaked: the timers are cleared and opacity is restored only if some transparency
            // remains.
            CloakTimer = 0;
            LastCloakCheckTime = 0;
            if (myRenderer.color.a < 1)
            {
                SetCloakColors(1);
            }
        }

        // Toggles only on a change, keeping hasCloneBuff and ClonedShip's active state equal.
        if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffClone) != hasCloneBuff)
        {
            hasCloneBuff = !hasCloneBuff;
            ClonedShip.SetActive(hasCloneBuff);
        }

        // Runs every frame so the main body re-centres as soon as the clone buff ends.
        PositionCloneShips();
        // The bounty target's radar dot is replaced by a marker that flips every 0.1 s of unscaled
        // time.
        if (GameParameters.bSubSystemBounty && SpaceObjectId == gameController.BountySpaceObjectId)
        {
            RadarMarkerSprite.enabled = false;
            if (Time.unscaledTime > TimeNextBountyBlink)
            {
                BountyMarker.SetActive(!BountyMarker.activeInHierarchy);
                TimeNextBountyBlink = Time.unscaledTime + 0.1f;
            }
        }
        else
        {
            RadarMarkerSprite.enabled = !IsOneAndOnlyPlayerShip; // do not show own radar marker
            BountyMarker.SetActive(false);
        }
    }

    /// <summary>
    /// Physics-rate work: it stops until the game starts and destroys the ship if its slot was
    /// cleared. It then handles boost recovery, energy regen, HUD bars, shield visuals, sounds and
    /// buff visuals, and calls SpaceObjectUpdate last.
    /// </summary>
    private void FixedUpdate()
    {

        if (!gameController.GameStarted)
        {
            return;
        }
        // An empty slot in AllSpaceGameObjects means the ship has been removed, so this object
        // destroys itself.
        if (gameController.AllSpaceGameObjects[SpaceObjectId] == null)
        {
            LogHandler.LogError(@"Destroyed ship Update was called " + SpaceObjectId + " mytype " + myType + " health " + health + " destructible " + destructible);
            Destroy(gameObject);
            return;
        }
        // Once three seconds have passed since the last boost, RestoreSomeBoost runs every physics
        // step.
        if (Time.fixedTime - lastBoostTime >= 3f)
        {
            RestoreSomeBoost();
        }

        // Energy gains 1 per SecondsBetweenValidFire × factor, e.g. 0.5 s × 2 gives one point per
        // second; the clone buff uses its own factor.
        var energyGaingRatioFactor = hasCloneBuff ? GameParameters.bShipRatioOfFireRateToEnergyRegenWhenCloned : GameParameters.bShipRatioOfFireRateToEnergyRegen;
        if (!GameController.PauseGame && Time.fixedTime >= TimeLastEnergyRegen + SecondsBetweenValidFire * energyGaingRatioFactor && energy < MaxEnergy)
        {
            energy += 1;
            TimeLastEnergyRegen = Time.fixedTime;
        }
        // Caps energy, including values raised elsewhere above MaxEnergy.
        energy = Mathf.Min(MaxEnergy, energy);
        // See PlayEnergyDepleteSfx: with energy at 3, firing down to 0 plays the sound once, and
        // regenerating to 1 and falling to 0 again does not.
        if (energy > 2)
        {
            PlayEnergyDepleteSfx = true;
        }

        if (energy == 0 && PlayEnergyDepleteSfx)
        {
            PlayEnergyDepleteSfx = false;
            myAS.pitch = 1;
            AudioClip sound = SoundsLibrary.Instance.EnergyDepletedSound;
            if (myAS.enabled == false)
            {
                LogHandler.LogWarning($"Trying to play energy depleted sound for disabled ship {SpaceObjectId}");
            }
            else
            {
                myAS.PlayOneShot(sound, PersistentData.VolumeLevel);
            }
        }

        // The local player's zone check is throttled to one per TimeBetweenZoneChecks.
        if (IsOneAndOnlyPlayerShip && (Time.fixedTime >= TimeLastZoneCheck + GameParameters.TimeBetweenZoneChecks))
        {
            TimeLastZoneCheck = Time.fixedTime;
            if (IsInsideRedZone())
            {
                PlayRedZoneSound();
            }
        }
        //Update health on UI if it's my ship
        if (SpaceObjectId == gameController.CameraFollowID)
        {
            // The CameraFollowID test means a spectator's HUD shows the followed ship's stats. The
            // float casts avoid integer division, e.g. 45 of 100 health gives 0.45.
            if (healthBar != null && healthBar.isActiveAndEnabled)
            {
                float new_fill_amount = (float)health / (float)MaxHealth;

                // Text and outline are only touched when the fill changes, limiting HUD writes to
                // actual value changes.
                if (new_fill_amount != healthBar.fillAmount) {
                    healthBar.fillAmount = new_fill_amount;

                    if (healthText == null)
                    {
                        healthText = GameObject.Find("HealthBarText").GetComponent<Text>();
                    }

                    healthText.text = $"{health} <color=#e0f0f0f0>| {MaxHealth}</color>";

                    if (healthOutline == null)
                    {
                        GameObject HealthBarOutline = GameObject.Find("HealthBarOutline");
                        if (HealthBarOutline != null)
                        {
                            healthOutline = HealthBarOutline.GetComponent<Image>();
                        }
                    }

                    // At 15 or less the outline takes the warning color; comparing with the stored
                    // color limits writes to the transitions.
                    if (health <= 15 && healthOutline.color == healthOutlineColor)
                    {
                        healthOutline.color = (Color)new Color32(234, 100, 100, 255);
                    } else if (health > 15 && healthOutline.color != healthOutlineColor)
                    {
                        healthOutline.color = healthOutlineColor;
                    }
                }
            }
            if (shieldBar != null && shieldBar.isActiveAndEnabled)
            {
                // Shield is a float and MaxShield is cast, so partial shield shows as partial
                // fill.
                float new_fill_amount = shield / (float)MaxShield;

                if (new_fill_amount != shieldBar.fillAmount) {
                    shieldBar.fillAmount = new_fill_amount;

                    if (shieldOutline == null)
                    {
                        shieldOutline = GameObject.Find("ShieldBarOutline").GetComponent<Image>();
                    }

                    if (shieldText == null) {
                        shieldText = GameObject.Find("ShieldBarText").GetComponent<Text>();
                    }

                    // The int cast truncates, e.g. 12.7 shows as "12".
                    shieldText.text = $"{(int)shield} <color=#e0f0f0f0>| {MaxShield}</color>";

                    if (shield <= 15 && shieldOutline.color == shieldOutlineColor)
                    {
                        shieldOutline.color = (Color)new Color32(234, 100, 100, 255);
                    } else if (shield > 15 && shieldOutline.color != shieldOutlineColor)
                    {
                        shieldOutline.color = shieldOutlineColor;
                    }
                }
            }
            if (boostBar != null && boostBar.isActiveAndEnabled)
            {
                // boostMeter is on a 0–100 scale, so 40 gives a fill of 0.4.
                float new_fill_amount = boostMeter / 100.0f;

                if (new_fill_amount != boostBar.fillAmount) {
                    boostBar.fillAmount = new_fill_amount;

                    if (boostText == null) {
                        boostText = GameObject.Find("BoostBarText")?.GetComponent<Text>();
                    }

                    boostText.text = $"{(int)boostMeter} <color=#e0f0f0f0>| {100}</color>";
                }
            }
        }

        // Shows or hides the main and clone shield sprites to match whether any shield remains.
        UpdateShields();

        // Expires the noise flag the sound helpers set for AI hearing.
        if (Time.fixedTime > MadeASoundTimer && MadeASound)
        {
            MadeASound = false;
        }

        if (IsOneAndOnlyPlayerShip)
        {
            // The alert plays on entering freighter range and is re-armed only after leaving it.
            if (IsFreighterClose())
            {
                if (!HasPlayedFreighterAlert)
                {
                    FreighterAlertSound();
                    HasPlayedFreighterAlert = true;
                }
            }
            else
            {
                HasPlayedFreighterAlert = false;
            }
        }

        // Shield is clamped here, after the HUD update above.
        if (shield > MaxShield)
        {
            shield = MaxShield;
        }

        // The break sound plays for every ship, but the regen sound only for the local player; the
        // flag resets either way.
        if (shield <= 0 && !ShieldBreakSoundPlayed)
        {
            ShieldBreakSound();
            ShieldBreakSoundPlayed = true;
        }
        else if (shield > 0 && ShieldBreakSoundPlayed)
        {
            if (IsOneAndOnlyPlayerShip)
            {
                ShieldRegenSound();
            }
            ShieldBreakSoundPlayed = false;
        }
        // The radar color shows whether the ship carries a buff, and is written only when it
        // differs.
        if (Buff.DoesShipCarryBuff(SpaceObjectId) == true && RadarMarkerSprite.color != (Color)GameParameters.RadarColorShipWithBuff)
        {
            RadarMarkerSprite.color = GameParameters.RadarColorShipWithBuff;
        }
        else if (Buff.DoesShipCarryBuff(SpaceObjectId) == false && RadarMarkerSprite.color != (Color)GameParameters.RadarColorShip)
        {
            RadarMarkerSprite.color = GameParameters.RadarColorShip;
        }

        // BuffRadarCloakedOpacityPercent is a percentage, e.g. 30 gives alpha 0.3 on the radar
        // dot.
        if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffRadarCloaking) == true && RadarMarkerSprite.color.a != GameParameters.BuffRadarCloakedOpacityPercent / 100f)
        {
            RadarMarkerSprite.color = new Color(RadarMarkerSprite.color.r, RadarMarkerSprite.color.g, RadarMarkerSprite.color.b, GameParameters.BuffRadarCloakedOpacityPercent / 100f);
        }
        else if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffRadarCloaking) == false && RadarMarkerSprite.color.a != 1f)
        {
            RadarMarkerSprite.color = new Color(RadarMarkerSprite.color.r, RadarMarkerSprite.color.g, RadarMarkerSprite.color.b, 1f);
        }

        // Swaps both shield sprites to the buffed art once when the shield buff appears, and back
        // once when it goes.
        if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffShieldIncrease) == true && ShieldSpriteSwapped == false)
        {
            myShieldRenderer.sprite = AssetLabeler.instance.ShieldBuffedSpriteLabelsDict[shipTypes[shipType]];
            ClonedShipInfo.myShieldRenderer.sprite = AssetLabeler.instance.ShieldBuffedSpriteLabelsDict[shipTypes[shipType]];
            ShieldSpriteSwapped = true;
        }
        else if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffShieldIncrease) == false && ShieldSpriteSwapped == true)
        {
            myShieldRenderer.sprite = AssetLabeler.instance.ShieldSpriteLabelsDict[shipTypes[shipType]];
            ClonedShipInfo.myShieldRenderer.sprite = AssetLabeler.instance.ShieldSpriteLabelsDict[shipTypes[shipType]];
            ShieldSpriteSwapped = false;
        }

        // The thrust buff enlarges both thruster animations; the clone copies the main scale.
        if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffThrustSpeed) == true && ThrustScaleIncreased == false)
        {
            ThrustAnim.transform.localScale = new Vector2(GameParameters.BuffThrusterAnimScale, GameParameters.BuffThrusterAnimScale);
            ClonedShipInfo.ThrustAnim.transform.localScale = ThrustAnim.transform.localScale;
            ThrustScaleIncreased = true;
        }
        else if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffThrustSpeed) == false && ThrustScaleIncreased == true)
        {
            ThrustAnim.transform.localScale = ThrustStartingScale;
            ClonedShipInfo.ThrustAnim.transform.localScale = ThrustStartingScale;
            ThrustScaleIncreased = false;
        }
        // The victory routine runs only while the local player is alive.
        if (Victory && gameController.myPlayerAlive)
        {
            VictoryBehavior();
        }
        // Mirrors the transform into the base fields each step before SpaceObjectUpdate.
        angle = transform.rotation.eulerAngles.z;
        location = transform.position;
        MyId = SpaceObjectId;
        // dont' do super updates, like rotations and forces because we're setting them directly in Server2Client for player sent commands
        SpaceObjectUpdate();
    }

    /// <summary>
    /// Null-safe so the clone's animator can be passed even when absent; it sets "boostType" only
    /// when it differs and shows the animator's object only while boosting.
    /// </summary>
    private void SetBoostAnimator(Animator animator)
    {
        if (animator != null && animator.isActiveAndEnabled && animator.GetInteger("boostType") != BoostType)
        {
            animator.SetInteger("boostType", BoostType);
        }
        // set whether it's visible or not
        if (animator != null && animator.gameObject.activeInHierarchy != boosting)
        {
            animator.gameObject.SetActive(boosting);
        }
    }

    /// <summary>
    /// The main and clone shields share the same shield value.
    /// </summary>
    private void UpdateShields()
    {
        UpdateShield(myShieldRenderer);
        UpdateShield(ClonedShipInfo.myShieldRenderer);
    }

    private void UpdateShield(SpriteRenderer shieldRenderer)
    {
        if (shieldRenderer == null)
        {
            return; // skip updating shield when there isn't one to update
        }
        // Toggles the renderer only when its state disagrees with shield > 0, so an empty shield
        // hides the sprite.
        if (((shield > 0) != shieldRenderer.enabled))
        {
            // shield level not synced with shield renderer, update the renderer
            shieldRenderer.enabled = !shieldRenderer.enabled;
            shieldRenderer.gameObject.tag = shieldRenderer.enabled ? "Untagged" : "DontBlink"; // prevents the red zone bullet storm from flashing or affecting the shield
        }
    }

    /// <summary>
    /// With the clone buff, the two bodies sit symmetrically about the parent, e.g.
    /// ClonedShipDistance 4 puts the clone at x = 2 and the main ship at x = -2; without it only
    /// the main ship is re-centred, since the clone is hidden.
    /// </summary>
    private void PositionCloneShips()
    {
        // position clone ships
        if (ClonedShip != null)
        {
            if (hasCloneBuff)
            {
                //Position directly within set distance from one another from the midpoint
                ClonedShip.transform.localPosition = new Vector3(GameParameters.ClonedShipDistance / 2, ClonedShip.transform.localPosition.y, ClonedShip.transform.localPosition.z);
                MainShip.transform.localPosition = new Vector3(-GameParameters.ClonedShipDistance / 2, MainShip.transform.localPosition.y, MainShip.transform.localPosition.z);
            }
            else
            {
                MainShip.transform.localPosition = new Vector3(0, MainShip.transform.localPosition.y, MainShip.transform.localPosition.z);
            }
        }
    }

    /// <summary>
    /// Called on firing: the ship becomes fully opaque at once, and the full CloakTimer makes
    /// Update fade it back over RechargeTime if still cloaked.
    /// </summary>
    public void RemoveCloak()
    {
        CloakTimer = GameParameters.CloakInfo.RechargeTime;
        LastCloakCheckTime = 0;
        SetCloakColors(1);
    }

    /// <summary>
    /// Blends linearly from the cloaked opacity at 0 to fully opaque at 1.
    /// </summary>
    private void SetCloakColors(float cloackOpacityPercentage)
    {
        var myOpacity = IsOneAndOnlyPlayerShip ? GameParameters.CloakInfo.SelfOpacity : GameParameters.CloakInfo.Opacity ;
        // E.g. Opacity 0.2 and percentage 0.5 give 0.8 × 0.5 + 0.2 = 0.6.
        var shipOpacity = (1.0f - myOpacity) * cloackOpacityPercentage + myOpacity;
        var cloakedNametagOpacity = IsOneAndOnlyPlayerShip ? GameParameters.CloakInfo.SelfOpacity :GameParameters.CloakInfo.NametagOpacity ;
        var nametagopacity = (1.0f - cloakedNametagOpacity) * cloackOpacityPercentage + cloakedNametagOpacity;
        // The true argument includes inactive children, so hidden parts such as the clone are also
        // faded.
        foreach (SpriteRenderer r in gameObject.GetComponentsInChildren<SpriteRenderer>(true))
        {

            var c = r.color;

            if (c.a == 1 || c.a == OpacityPercent) // only effect opacity if the sprite is normally opaque or already cloaked by shipAlive()
            {
                r.color = new Color(c.r, c.g, c.b, shipOpacity);
            }

        }

        // The main renderer is forced to white, so only its alpha carries state; the clone copies
        // it.
        myRenderer.color = new Color(1f, 1f, 1f, shipOpacity);
        ClonedShipInfo.renderer.color = myRenderer.color;

        // nametagParentGameObject is a prefab that's instantiated and not a child
        if (nameTagParentGameObject != null)
        {
            foreach (SpriteRenderer r in nameTagParentGameObject.GetComponentsInChildren<SpriteRenderer>(true))
            {
                var c = r.color;
                if (c.a == 1 || c.a == OpacityPercent) // only effect opacity if the sprite is normally opaque or already cloaked by shipAlive()
                {
                    r.color = new Color(c.r, c.g, c.b, NametagOpacity);
                }
            }
        }

        SetIonTrailerOpacity(shipOpacity); // cloaked ships shouldn't draw maximum opacity thruster trails, but still draw them faintly
        // Stored for the next call's alpha test and for LateUpdate's nametag coloring.
        OpacityPercent = shipOpacity;
        NametagOpacity = nametagopacity;
    }

    /// <summary>
    /// The shield regen buff scales the out-of-combat delay by a percentage, e.g. 5 s at 60 gives 3
    /// s.
    /// </summary>
    public bool IsInCombat()
    {
        if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffShieldRegen))
        {
            return (Time.fixedTime < (TimeOfLastCombat + GameParameters.TimeOutOfCombatToStartShieldRecharge * (GameParameters.BuffShieldRechargeDelayPercentModifier / 100f)));
        }
        else
        {
            return (Time.fixedTime < (TimeOfLastCombat + GameParameters.TimeOutOfCombatToStartShieldRecharge));
        }
    }

    /// <summary>
    /// Runs after movement, placing the floating tags at the ship's offsets with world-aligned
    /// rotation and filling in their text.
    /// </summary>
    private void LateUpdate()
    {

        if (nameTagParentGameObject != null && NametagPosition != null && gameObject.activeSelf)
        {

            // The local offset is added without rotating it, so the tag keeps the same world
            // offset however the ship turns.
            nameTagParentGameObject.transform.position = NametagPosition.parent.transform.position + NametagPosition.transform.localPosition;
            nameTagParentGameObject.transform.rotation = Quaternion.identity;
            NametagPosition.transform.rotation = Quaternion.identity;
            if (gameController.GameStarted)
            {
                if (nameTagParentGameObject.activeSelf == false)
                {
                    nameTagParentGameObject.SetActive(true);
                }

                if (nameTagParent == null)
                {
                    nameTagParent = nameTagParentGameObject.GetComponent<Nametag>();
                    nameTagParent.mySpaceObjectId = SpaceObjectId;
                }
                // Falls back to "Null" when no name is known for this id.
                nameTagParent.myText.text = gameController.PlayerNames[SpaceObjectId]?? "Null";
                nameTagParent.DefaultColors(NametagOpacity);

                // Lookup who's in first second or third and change acordingly

                var leaderIndex = TopThreeUIManager.instance.LeaderIndex(SpaceObjectId);
                // A non-negative index marks a top-three player, whose tag is recolored by rank.
                if (leaderIndex >= 0)
                {
                    nameTagParent.ChangeColors(leaderIndex,NametagOpacity);
                }
            }
            else
            {
                nameTagParentGameObject.SetActive(false);
            }
        }
        if (HealthTagParentGameObject != null && HealthTagPosition != null && gameObject.activeSelf)
        {
            // The health tag is visible only when health display is on and the game has started.
            HealthTagParentGameObject.SetActive(GameController.DisplayHealth && gameController.GameStarted);
            if (GameController.DisplayHealth && gameController.GameStarted)
            {
                HealthTagParentGameObject.transform.position = HealthTagPosition.parent.transform.position + HealthTagPosition.transform.localPosition;
                // Pins z to -5 whatever the ship's z.
                HealthTagParentGameObject.transform.position = new Vector3(HealthTagParentGameObject.transform.position.x, HealthTagParentGameObject.transform.position.y, -5);
                HealthTagParentGameObject.transform.rotation = Quaternion.identity;
                HealthTagPosition.transform.rotation = Quaternion.identity;
                if (HealthTag == null)
                {
                    HealthTag = HealthTagParentGameObject.GetComponent<Nametag>();
                }

                // Throttled to once per second; the text is assigned only when it changed.
                if (Time.fixedTime >= TimeForNextHealthTagUpdate)
                {
                    TimeForNextHealthTagUpdate = Time.fixedTime + 1.0f;
                    // The shield is truncated to one decimal, e.g. 12.37 becomes 12.3; the
                    // inventory bits follow the debug info.
                    string healthString = $"ID:{SpaceObjectId} H:{GetHealth()} S:{(int)(GetShield() * 10) / 10.0f} E:{GetEnergy()}\n" +
                                        $"{DebugInfo}/{bufInventoryAsHex()}";
                    if (healthString != HealthTag.myText.text)
                    {
                        HealthTag.myText.text = healthString;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Trail alpha is ThrusterIonTrailerOpacity0to1 clamped to 0–1, times opacityAmount when given,
    /// e.g. 0.8 × 0.5 = 0.4.
    /// </summary>
    void SetIonTrailerOpacity(float? opacityAmount = null)
    {
        if (IonTrailRenders == null)
        {
            // Only the main ship's active trails are found, but the clone's are gathered even
            // while inactive.
            IonTrailRenders = GetComponentsInChildren<TrailRenderer>();
            IonTrailRenders = IonTrailRenders.Concat(ClonedShip.GetComponentsInChildren<TrailRenderer>(true)).ToArray();
        }
        // The trail objects are switched on for the material edits, and the main trail's earlier
        // state is then restored to both.
        bool active = ThrusterIonTrail.activeSelf;
        ThrusterIonTrail.SetActive(true);
        ClonedShipInfo.ThrusterIonTrail.SetActive(true);

        foreach (TrailRenderer t in IonTrailRenders)
        {
            foreach (Material p in t.materials)
            {
                if (p == null)
                {
                    LogHandler.LogError("Unable to locate color of ion trail");
                    continue;
                }
                Color c = p.GetColor("_BaseColor");
                // The parameter is clamped so a configuration outside 0–1 still yields a valid
                // alpha.
                var newAlpha = Math.Min(1, Math.Max(0, GameParameters.ThrusterIonTrailerOpacity0to1));
                if (opacityAmount != null)
                {
                    newAlpha *= opacityAmount.Value;
                }
                c.a = newAlpha;
                p.SetColor("_BaseColor", c);
            }
            ThrusterIonTrail.SetActive(active);
            ClonedShipInfo.ThrusterIonTrail.SetActive(active);

        }
    }

    /// <summary>
    /// Turns off every preset and the generic trail on both bodies, then enables the preset for
    /// this type when ThrusterIonTrailType is 1, or the generic trail otherwise.
    /// </summary>
    private void SetTrailPreset(int type)
    {
        foreach (GameObject g in ionTrailPresets)
        {
            g.SetActive(false);
        }

        foreach (GameObject g in ClonedShipInfo.ionTrailPresets)
        {
            g.SetActive(false);
        }

        ThrusterIonTrail.SetActive(false);
        ClonedShipInfo.ThrusterIonTrail.SetActive(false);

        LogHandler.Assert(ionTrailPresets.Length == shipTypes.Length, $"Missmatch in StandardShip prefab of IonTrailPreset.Length {ionTrailPresets.Length} and shipTypes.Length {shipTypes.Length}  ");
        LogHandler.Assert(ClonedShipInfo.ionTrailPresets.Length == shipTypes.Length, $"Missmatch in StandardShip prefab of ClonedShipInfo.IonTrailPreset.Length {ClonedShipInfo.ionTrailPresets.Length} and shipTypes.Length {shipTypes.Length}  ");

        // An out-of-range type is logged and replaced with 0 for this call only.
        if (type >= ionTrailPresets.Length || type < 0)
        {
            LogHandler.LogError($" Invalid Ship Type {type} for ship {SpaceObjectId} ");
            type = 0;
        }
        if (GameParameters.ThrusterIonTrailType == 1)
        {
            //default
            ionTrailPresets[type].SetActive(true);
            ClonedShipInfo.ionTrailPresets[type].SetActive(true);
        }
        else
        {
            ThrusterIonTrail.SetActive(true);
            ClonedShipInfo.ThrusterIonTrail.SetActive(true);
        }

        // Reapplies the base alpha to the newly enabled trails.
        SetIonTrailerOpacity();
    }

    /// <summary>
    /// Stops the trails, so they only start again on the next thrust test, and clears motion and
    /// refills energy, e.g. after a respawn; IonTrailRenders must already be built.
    /// </summary>
    public void ResetShipMovementAndTrail()
    {
        foreach (TrailRenderer t in IonTrailRenders)
        {
            t.emitting = false; // also stop this.emitting so the next thrust test will activate the trail again
        }
        myRB.velocity = Vector2.zero;
        myRB.angularVelocity = 0;
        energy = MaxEnergy;
    }

    /// <summary>
    /// Only the preset trail mode is colored, through the IonTrail component on ClonedShipInfo's
    /// preset for shipType; an invalid shipType is reset to 0 on the field itself.
    /// </summary>
    private void SetTrailColor(Color color)
    {

        if (GameParameters.ThrusterIonTrailType == 1)
        {
            if (shipType >= ClonedShipInfo.ionTrailPresets.Length || shipType < 0)
            {
                LogHandler.LogError($"SetTrailColor id {SpaceObjectId} shipType {shipType} is invalid, setting it to 0 now. ionTrailPresets.Length {ionTrailPresets.Length}");
                shipType = 0;
            }
            if (ClonedShipInfo != null && ClonedShipInfo.ionTrailPresets[shipType] != null)
            {
                IonTrail IT = ClonedShipInfo.ionTrailPresets[shipType].GetComponent<IonTrail>();
                if (IT != null)
                {
                    IT.SetColorOfTrail(color);
                }
            }
        }
    }

    /// <summary>
    /// A dead or inactive ship reports no slotted buffs, whatever its slots hold.
    /// </summary>
    public bool IsBuffSlotted(Buff.BuffType buffType)
    {
        bool Slotted = false;
        if (IsShipAlive(SpaceObjectId))
        {
            for (int i = 0; i < Buffs.Length; i++)
            {
                if (Buffs[i] == buffType)
                {
                    Slotted = true;
                    break;
                }
            }
        }
        return Slotted;
    }

    //Buff inventory handling
    //-------------------------

    public bool IsBufInInventory(Buff.BuffType buff)
    {

        // A null inventory counts as empty.
        bool exists = false;
        if (BuffInventory != null)
        {

            exists = BuffInventory.Contains(buff);
        }

        return exists;
    }

    /// <summary>
    /// Used in debug info for signal debugging. Reurns a number actually.
    /// </summary>
    /// <returns></returns>
    public string bufInventoryAsHex()
    {
        int hex = 0;
        if (SpaceObjectId == 0)
        {
            hex = 0; // hack for 0 being red and visible, use this as a detector
        }
        // Bit n is set when buff type n is in the inventory, e.g. types 0 and 3 give 1 + 8 = 9,
        // shown as "9", and types 1 and 4 give 18, shown as "12".
        for (int type = 0; type < GameParameters.MaxBuffTypes; type++)
        {
            bool exists = IsBufInInventory((Buff.BuffType)type);
            hex += (exists ? 1 : 0) << type;
        }
        return hex.ToString("X");//formats number as hex
    }

    // returns the previous state
    public bool AddBufToInventory(Buff.BuffType buff)
    {
        // The list is created on demand; when bSubSystemBuffInventory is off nothing is added and
        // the result is false.
        bool alreadyHad = false;
        if (BuffInventory == null)
        {
            BuffInventory = new List<Buff.BuffType>(GameParameters.MaxBuffTypes); // initialize with capacity of possible buffs for robustness
        }

        if (GameParameters.bSubSystemBuffInventory)
        {
            alreadyHad = IsBufInInventory(buff);

            if (!alreadyHad)
            {
                BuffInventory.Add(buff);
            }
        }

        return alreadyHad;
    }

    /// <summary>
    /// ResetBuffs should be a member function for spaceobjects and not ships
    /// and differences between the two should be handled in into function overrides
    /// </summary>
    public override void ResetBuffs()
    {
        LogHandler.Log($"ResetBuffs all buffs for ship {SpaceObjectId}");

        // Fills every slot of a new array sized MaxBuffsPerShip with none, and starts the
        // inventory empty with a small capacity.
        LogHandler.Assert(Buffs != null, "BUffs null!");
        // initialize shiplike spaceObject buffs
        BuffInventory = new List<Buff.BuffType>(4);
        NextBuffSlot = -1;
        Buffs = new Buff.BuffType[GameParameters.MaxBuffsPerShip];
        for (int i = 0; i < Buffs.Length; i++)
        {
            Buffs[i] = Buff.BuffType.none;
        }
    }

    /// <summary>
    /// The tags are unparented, so they must be toggled here explicitly; the health tag returns
    /// only if health display is enabled.
    /// </summary>
    protected override void OnActivate(bool activate)
    {
        if (nameTagParentGameObject != null)
        {
            nameTagParentGameObject.SetActive(activate);
        }
        if (HealthTagParentGameObject != null)
        {
            if (activate && GameController.DisplayHealth)
            {
                HealthTagParentGameObject.SetActive(activate);
            }
            else
            {
                HealthTagParentGameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The tags are not children, so destroying the ship would otherwise leave them in the scene.
    /// </summary>
    public void OnDestroy()
    {
        if (nameTagParentGameObject != null)
        {
            Destroy(nameTagParentGameObject);
        }
        if (HealthTagParentGameObject != null)
        {
            Destroy(HealthTagParentGameObject);
        }
    }
    //Shooting functionality
    public void ResetFireTimer()
    {
        TimeForNextFire = 0;
    }

    //This function will be assigned to a controller press
    public override void Fire()
    {
        // Returns without firing when the nose is missing or the ship is inactive.
        if (shipTip == null)
        {
            LogHandler.LogError($"Firing from a ship with no tip {SpaceObjectId}");
            return;
        }
        if (gameObject.activeSelf == false)
        {
            // this can happen because the ship is killed but it's AI still registers command for some frames
            return;
        }
        // Any shot reveals a cloaked ship.
        RemoveCloak();
        // The triblaster adds bullets at -5 and +5 degrees before the centre shot; each bullet
        // costs 1 energy and is doubled by the clone, so a cloned triblaster volley costs 6.
        if (Weapon == ObjectControlCommand.WeaponSelectedEnum.Triblaster)
        {
            FireOneBullet(-5);
            FireOneBullet(5);
        }

        FireOneBullet();

        FireSound();
    }

    /// <summary>
    /// Spawns one bullet from the nose, plus one from the clone's nose, at the ship's heading
    /// turned by OffsetDegrees, then sets the next allowed fire time.
    /// </summary>
    void FireOneBullet(int OffsetDegrees = 0)
    {
        // The local function captures this variable, so the offset applied below is visible when
        // it runs.
        Quaternion quaternion = transform.rotation;
        void FireBulletFromLocation(Transform transform)
        {
            energy -= 1;
            GameObject shoot = Instantiate(bulletPrefab, new Vector3(transform.position.x, transform.position.y, 0), quaternion);
            shoot.GetComponent<Animator>().SetInteger("BulletType", BulletType);

            var damage = GameParameters.ShipBulletDamage;
            if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffBulletDamage))
            {
                damage += GameParameters.BuffBulletDamageIncrease;
                shoot.transform.localScale *= 1 + ((GameParameters.BuffBulletDamageSizePercentIncrease) / 100f); // increase size
            }
            Bullet b = shoot.GetComponent<Bullet>();
            b.MyCreatorId = SpaceObjectId;
            b.damage = damage;
            b.ObjectUsedUp = false;
            b.ShotFromTriblaster = (Weapon == ObjectControlCommand.WeaponSelectedEnum.Triblaster);
        }
        // E.g. a heading of 90° with offset -5 gives 85°.
        if (OffsetDegrees != 0)
        {
            var current = quaternion.eulerAngles;
            current += new Vector3(0, 0, OffsetDegrees);
            quaternion = Quaternion.Euler(current);
        }
        FireBulletFromLocation(shipTip.transform);
        if (hasCloneBuff)
        {
            FireBulletFromLocation(ClonedShipInfo.shipTip.transform);
        }
        // Measured in unscaled time, unlike most other timers here, which use fixed time.
        TimeForNextFire = Time.unscaledTime + SecondsBetweenValidFire;
    }

    /// <summary>
    /// The loop keeps playing while thrusting or boosting. Boosting doubles the pitch and scales
    /// the volume by 10, e.g. volume level 0.5 with 20 percent gives 0.1 normally and 1.0 when
    /// boosting.
    /// </summary>
    public void PlayThrustSoundInLoop(bool on)
    {
        if (on || boosting)
        {
            if (gameObject.activeSelf == false)
            {
                LogHandler.Log($"Trying to play thrust sound for disabled ship {SpaceObjectId}");
            }
            else if (myThrustAS.isPlaying == false)
            {
                myThrustAS.Play();
            }
            if (boosting)
            {
                myThrustAS.volume = myThrustAS.volume = PersistentData.VolumeLevel * GameParameters.ThrusterSoundPercentFullVolume / 100 * 10;
                myThrustAS.pitch = 2;
            }
            else
            {
                myThrustAS.volume = PersistentData.VolumeLevel * GameParameters.ThrusterSoundPercentFullVolume / 100;
                myThrustAS.pitch = 1;
            }
        }
        else
        {
            // Stops as soon as neither thrust nor boost is active.
            myThrustAS.Stop();
        }
    }

    public void FireSound()
    {
        if (myAS.enabled == false)
        {
            LogHandler.Log($"Trying to play fire sound for disabled ship {SpaceObjectId}");
        }
        else
        {
            myAS.pitch = 1;
            // Clip priority: triblaster first, then the fire rate buff sound, then the plain shot.
            AudioClip sound = Weapon == ObjectControlCommand.WeaponSelectedEnum.Triblaster ? SoundsLibrary.Instance.BuffTriBlasterSound : Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffFireRate) ? SoundsLibrary.Instance.BuffFireFasterSound : SoundsLibrary.Instance.FireWeaponSound;
            if (myAS.enabled == false)
            {
                LogHandler.Log($"Trying to play fire sound for disable ship {SpaceObjectId}");
            }
            else
            {
                myAS.PlayOneShot(sound, PersistentData.VolumeLevel);
            }
        }
        // The noise flag is set even when the source is disabled, so AI hearing still reacts to
        // shots.
        MadeASound = true;
        MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
    }

    public void PlayVictorySound()
    {
        myAS.pitch = 1;
        AudioClip sound = SoundsLibrary.Instance.VictorySound;
        if (myAS.enabled == false)
        {
            LogHandler.LogWarning($"Trying to play victory sound for disable ship {SpaceObjectId}");
        }
        else
        {
            myAS.PlayOneShot(sound, PersistentData.VolumeLevel);
        }
    }

    /// <summary>
    /// Plays only for the local player inside the red zone, and never over a sound already playing;
    /// the noise flag is set regardless.
    /// </summary>
    private void PlayRedZoneSound()
    {
        if (IsOneAndOnlyPlayerShip && IsInsideRedZone() && myRedZoneAS.isPlaying == false)
        {
            myRedZoneAS.pitch = 1;
            if (myRedZoneAS.enabled == false)
            {
                LogHandler.LogWarning($"Trying to play red zone sound for disable ship {SpaceObjectId}");
            }
            else
            {
                myRedZoneAS.PlayOneShot(SoundsLibrary.Instance.ZoneHitSound, PersistentData.VolumeLevel);
            }

        }
        MadeASound = true;
        MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
    }

    public override void PlayCollisionSound(bool bounceCollision)
    {
        if (!gameController.gameOver)
        {
            // The shield regen buff raises the hit pitch to 1.2.
            if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffShieldRegen))
            {
                myAS.pitch = 1.2f;
            }
            else
            {
                myAS.pitch = 1f;
            }

            // A new hit sound does not start while the source is still playing.
            if (!myAS.isPlaying)
            {
                if (myAS.enabled == false)
                {
                    LogHandler.Log($"Trying to play been hit sound for disable ship {SpaceObjectId}");
                }
                else
                {
                    myAS.PlayOneShot(bounceCollision ? SoundsLibrary.Instance.BuffBounceSound : SoundsLibrary.Instance.HitSound, PersistentData.VolumeLevel);
                }
            }
        }
        MadeASound = true;
        MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
    }

    //Called by a spectator when a ship dies to get them out of spectator mode.
    public static void RemoveSpectator(int SpaceObjectId, int ignoreId)
    {
        LogHandler.Assert(false, $"client called RemoveSpectator ");
        // Scans every ship slot except ignoreId, removes the given id from its spectators and
        // recomputes HasSpectator; each slot below MaxShips is cast to Ship.
        for (int i = 0; i < GameParameters.MaxShips; i++)
        {
            Ship s = (Ship)gameController.AllSpaceGameObjects[i];
            if (s != null && s.SpaceObjectId != ignoreId)
            {
                if (s.Spectators.Contains(SpaceObjectId))
                {
                    LogHandler.Log($"RemoveSpectator() {SpaceObjectId} to ship {i}");
                    s.Spectators.Remove(SpaceObjectId);
                }
                s.HasSpectator = s.Spectators.Count > 0;
            }
        }
    }

    public override void SpawnDeathSound(string explosionKey = null)
    {
        // The explosion object is unparented so it outlives the ship.
        GameObject exp = Instantiate(gameController.ShipDeathPrefab, this.transform.position, Quaternion.identity, null);

        // find the sound effct based on the explosion key and fall back to generic
        // explosion sound if there is a problem
        string explosionSoundKey = !String.IsNullOrEmpty(explosionKey) && GameParameters.ShipExplosionSoundMap.ContainsKey(explosionKey)
                        ? GameParameters.ShipExplosionSoundMap[explosionKey]
                        : null;
        // The sound key is resolved before this fallback, so an empty key gets no mapped sound and
        // later falls back to ShipExplosionSound, while scale and speed use "Explosion".
        if (String.IsNullOrEmpty(explosionKey))
        {
            LogHandler.Log($"Ship {SpaceObjectId} Replacing missing explosion key with generic Explosion");
            explosionKey = "Explosion";
        }
        // Scale is applied only when the key has a mapped scale.
        if (GameParameters.cShipExplosionScaleMap.ContainsKey(explosionKey))
        {
            var scale = GameParameters.cShipExplosionScaleMap[explosionKey];
            exp.transform.localScale = new Vector3(scale, scale, scale);
        }

        LogHandler.Log($"Ship {SpaceObjectId} SpawnDeathSound() explosionSoundKey {explosionSoundKey}");


        var explosionClip = SoundsLibrary.Instance[explosionSoundKey];
        if (explosionClip == null)
        {
            LogHandler.Log($"Ship {SpaceObjectId} Replacing missing explosion sound key with generic Explosion sound");
            explosionClip = SoundsLibrary.Instance.ShipExplosionSound;
        }

        // Dying inside the red zone always uses the red zone death sound.
        AudioClip sound = IsInsideRedZone() ? SoundsLibrary.Instance.DeathToRedZoneSound : explosionClip;
        DeathSound deathSound = exp.GetComponent<DeathSound>();
        if (deathSound != null)
        {
            // Unmapped keys use the default animation speed.
            if (GameParameters.cShipExplosionSpeedMap.ContainsKey(explosionKey))
            {
                deathSound.animationSpeed = GameParameters.cShipExplosionSpeedMap[explosionKey]; // Set the speed of the animation based on the explosion type
            }
            else
            {
                deathSound.animationSpeed = GameParameters.cShipDefaultExplosionSpeed; // Otherwise set the speed to default
            }
            deathSound.PlaySound(sound);
            deathSound.PlayAnim(explosionKey);
        }
    }

    public void FreighterAlertSound()
    {
        myAS.pitch = 1;
        if (myAS.enabled == false)
        {
            LogHandler.Log($"Trying to play alert sound for disable freighter {SpaceObjectId}");
        }
        else
        {
            myAS.PlayOneShot(SoundsLibrary.Instance.FreighterAlertSound, PersistentData.VolumeLevel);
        }

        MadeASound = true;
        MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
    }

    /// <summary>
    /// Unlike the other sound helpers, it plays without checking whether the source is enabled.
    /// </summary>
    public void BuffPickupSound()
    {
        myAS.PlayOneShot(SoundsLibrary.Instance.BuffPickupSound, PersistentData.VolumeLevel);
        MadeASound = true;
        MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
    }

    /// <summary>
    /// The break and regen sounds are triggered from FixedUpdate's shield edge detection.
    /// </summary>
    public void ShieldBreakSound()
    {
        if (myAS.enabled == false)
        {
            LogHandler.Log($"Trying to play shield breadk sound for disabled ship {SpaceObjectId}");
        }
        else
        {
            myAS.PlayOneShot(SoundsLibrary.Instance.ShieldDepletedSound, PersistentData.VolumeLevel);
        }
        MadeASound = true;
        MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
    }

    public void ShieldRegenSound()
    {
        if (myAS.enabled == false)
        {
            LogHandler.Log($"Trying to play shield regen sound for disabled ship {SpaceObjectId}");
        }
        else
        {
            myAS.PlayOneShot(SoundsLibrary.Instance.ShieldReplenishSound, PersistentData.VolumeLevel);
        }
        MadeASound = true;
        MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
    }

    /// <summary>
    /// Handles contact with another space object: it computes damage, applies it through
    /// TakeDamage, and for the local ship reports it to the server. It then applies the bounce
    /// buff's effects: the bouncer reverses and launches what it hit, and the other ship is frozen
    /// and pushed.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        int HitId = -3; // obvious non-id to make sure there's not a hit wasn't switched correctly
        SpaceObject HitId_SpaceObject = null;
        string tag = "go-null";
        // Objects tagged NotSpaceObject, and objects without a SpaceObject component, are ignored.
        if (collision.gameObject != null && collision.gameObject.CompareTag("NotSpaceObject"))
        {
            return;
        }
        if (collision.gameObject != null)
        {
            tag = collision.gameObject.tag;
            HitId_SpaceObject = collision.gameObject.GetComponent<SpaceObject>();
            if (HitId_SpaceObject != null)
            {
                HitId = HitId_SpaceObject.SpaceObjectId;
            }
            else
            {
                return; // we're getting a collision packet from a destroyed object (bullet or else. should still be in game, but still ghosting)
            }
        }

        // Nothing counts before the game starts or during pregame.
        if (!gameController.GameStarted || gameController.InPregame || collision.gameObject == null)
        {
            // we're getting a collision packet from a destroyed object (bullet or else. should still be in game, but still ghosting)
            LogHandler.LogWarning($"Ignoring ship collision, null or not in game. id: {SpaceObjectId} with {tag} ColliderSpaceObjectId {HitId} ");
            return;
        }
        // Bullet contacts cause no collision damage here.
        if (collision.gameObject.tag == "Bullet")
        {
            return;
        }

        // Bounce status is read for both ids before the cooldown check.
        var TheyAreBouncer = Buff.IsBuffSlotted(HitId, Buff.BuffType.BuffBounce);
        var weAreBouncer = Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffBounce);
        if (weAreBouncer)
        {
            LogHandler.Log($"Ship {SpaceObjectId} is bouncer and Collided with {HitId} ");
        }
        if (TheyAreBouncer)
        {
            LogHandler.Log($"Ship {SpaceObjectId} Collided with bouncer {HitId} ");
        }

        // prevent multiple collisions in a short time from emitting damage per collision; only one damage per spaceObject
        if (LastSpaceObjectIdWeHit == HitId && Time.fixedTime < (LastTimeCollided + 1.5)) // cooldown is 1.5 seconds
        {
            return;
        }
        // Records the contact for the 1.5 s per-object cooldown.
        LastSpaceObjectIdWeHit = HitId;
        LastTimeCollided = Time.fixedTime;

        Vector2 relativeVelocity = collision.relativeVelocity; // this velocity is close, but not quite the same as the ships's velocity
        float approxDamage = Mathf.Abs(relativeVelocity.magnitude);
        // E.g. relative speed 10 with a modifier of 0.1 gives 1.5.
        float collisionDamage = approxDamage * GameParameters.VelocityConstantModifierForCollisions + 0.5f; // a max of 0.5 damage (plus existing velocity damage) will happen for soft hits


        bool shouldBounce;
        if (TheyAreBouncer)
        {
            float unModified = collisionDamage;
            float modified = collisionDamage * GameParameters.BuffBounceDamagePercentModifier / 100f;
            // The bouncer's percentage scales the damage but also sets a floor, e.g. 50 percent
            // turns 1.5 into 0.75, and 0.5 into max(0.5, 0.25) = 0.5.
            collisionDamage = Mathf.Max(GameParameters.BuffBounceDamagePercentModifier / 100f, modified);
            LogHandler.Log($"Buffed collision hit ship {SpaceObjectId} taking {collisionDamage} instead of {unModified}  rawDamage: {modified}");
        }
        else
        {
            // Ordinary hits round to 0 or 1, e.g. 1.5 gives 1 and 0.8 gives 0.
            collisionDamage = collisionDamage < 1 ? 0 : 1;
        }

        // Bouncing happens only when exactly one side has the bounce buff.
        shouldBounce = TheyAreBouncer ^ weAreBouncer;

        // A bouncer takes no damage from its own collisions.
        TakeDamage(weAreBouncer ? 0 : collisionDamage, HitId, false, true, shouldBounce,false, false);

        // Only the local player's ship sends its collision damage to the server.
        if (IsOneAndOnlyPlayerShip)
        {
            LogHandler.Log($" My Playership {SpaceObjectId} hit by {HitId} at relative velocity {approxDamage} for damage {collisionDamage}");
            ObjectControlCommand command = new ObjectControlCommand(SpaceObjectId, collisionDamage);
            gameController.TransmitOcc2Server(command);
        }
        // Spin is cancelled, then freighters or asteroids in their id ranges are launched along
        // their own heading, and the ship's own velocity is reversed.
        if (weAreBouncer) // bouncer gets no damage, but bounces
        {
            myRB.angularVelocity = 0; // reset any spinning
            // Freighter and asteroid ids are recognized by start index plus count ranges.
            if (((HitId >= GameParameters.FreighterStartIndex && HitId - GameParameters.FreighterStartIndex < GameParameters.MaxFreighters ||
                (HitId >= GameParameters.AsteroidStartIndex && HitId - GameParameters.AsteroidStartIndex < GameParameters.MaxAsteroids))))
            { // only do for collision from asteroids/freighters or this might be double applied along with collision from freighter
                if (HitId_SpaceObject.myType == SpaceObject.SpaceObjectType.Freighter)
                {
                    float TimeToContinue = Time.fixedTime + GameParameters.BuffBounceShipFreezeTime;
                    LogHandler.Log($"Telling freighter {HitId_SpaceObject.SpaceObjectId} to stop reacting unitl {TimeToContinue}");
                    HitId_SpaceObject.TimeToContinueMovement = TimeToContinue;
                }
                if (HitId_SpaceObject.myType == SpaceObject.SpaceObjectType.Asteroid)
                {
                    // The bouncer sets the asteroid's drag to three quarters of the ship's drag.
                    HitId_SpaceObject.myRB.drag = myRB.drag * 0.75f; // keep asteroids bouncy but still a little slower;
                    LogHandler.Log($"Putting drag {HitId_SpaceObject.myRB.drag} on asteroid {HitId_SpaceObject.SpaceObjectId} to slow it down");
                }
                float myVelocityAbs = GetVelocity().magnitude;
                float theirVelocityAbs = HitId_SpaceObject.GetVelocity().magnitude;
                Vector2 theirVelocityDir = HitId_SpaceObject.GetVelocity().normalized;

                // E.g. speeds 3 and 2 with a multiplier of 2 give 10, never less than
                // BuffBounceAstFrghtMinVelocity.
                float velocityAmount = (myVelocityAbs + theirVelocityAbs) * GameParameters.BuffBounceAstFrghtMultiplier;
                velocityAmount = Mathf.Max(velocityAmount, GameParameters.BuffBounceAstFrghtMinVelocity);

                Vector2 newVelocity = theirVelocityDir * (velocityAmount);
                LogHandler.Log($"Asteroid/freighter collision with us a bouncer {HitId_SpaceObject.SpaceObjectId} velocity: {GetVelocity()} myspeed: {myVelocityAbs} mydirection: {GetVelocity().normalized} boosted them from {HitId_SpaceObject.GetVelocity()} to {newVelocity} from speed {HitId_SpaceObject.GetVelocity().magnitude} to {velocityAmount} direction: from {theirVelocityDir} to {newVelocity.normalized} ");
                HitId_SpaceObject.SetVelocity(newVelocity);
            }



            // Captured only so the log can show the velocity before reversal.
            Vector2 velocity = GetVelocity();
            myRB.velocity *= -1; // backup by reversing. Server should tell us the proper velocity if out of sync, but this is fine since we know what it would be

            LogHandler.Log($"I am buffed ship {SpaceObjectId} reversing my velocity from {velocity} on collision to {GetVelocity()}");
        }
        else // collision with buffed ship, let the buffed ship tell us that it hit us and to shove us away
        {
            // A non-bouncer hitting an asteroid sets its drag to a third of the ship's.
            if (HitId_SpaceObject.myType == SpaceObject.SpaceObjectType.Asteroid)
            {
                HitId_SpaceObject.myRB.drag = myRB.drag / 3; // keep asteroids bouncy but still a little slower;
                LogHandler.Log($"Putting drag {HitId_SpaceObject.myRB.drag} on asteroid {HitId_SpaceObject.SpaceObjectId} to slow it down");
            }

            // A ship hit by a bouncer stops reacting until the freeze time ends; for the local
            // player, input is paused too.
            if (TheyAreBouncer)
            {
                if (SpaceObjectId == gameController.PlayerShipID)
                {
                    InputHandler.PauseInput(GameParameters.BuffBounceShipFreezeTime);
                }
                float TimeToContinue = Time.fixedTime + GameParameters.BuffBounceShipFreezeTime;
                LogHandler.Log($"Ship {SpaceObjectId} Hit by bouncer ship {HitId_SpaceObject.SpaceObjectId} will stop moving unitl {TimeToContinue}");
                TimeToContinueMovement = TimeToContinue;
                float theirVelocityAbs = HitId_SpaceObject.GetVelocity().magnitude;
                Vector2 theirVelocityDir = HitId_SpaceObject.GetVelocity().normalized;
                Vector2 myVelocityDir = GetVelocity().normalized;
                float myVelocityAbs = GetVelocity().magnitude;
                // The push keeps this ship's own direction with the combined speed scaled, e.g. 3
                // and 2 with multiplier 1.5 give 7.5, at least BuffBounceShipMinVelocity.
                float velocityAmount = (myVelocityAbs + theirVelocityAbs) * GameParameters.BuffBounceShipMultiplier;
                velocityAmount = Mathf.Max(velocityAmount, GameParameters.BuffBounceShipMinVelocity);

                Vector2 newVelocity = myVelocityDir * (velocityAmount);
                LogHandler.Log($"ship: {SpaceObjectId} hit by bouncer: {HitId_SpaceObject.SpaceObjectId} velocity: {HitId_SpaceObject.GetVelocity()} bouncersVel: {theirVelocityAbs} bouncersDir: {theirVelocityDir} myDir: {myVelocityDir}  myspeed: {GetVelocity()} to {newVelocity} from speed {myVelocityAbs} to {velocityAmount} ");
                SetVelocity(newVelocity);
            }



        }
    }

    /// <summary>
    /// Returns the nearest other ship within AITargetDetectionRadius, or null when there is none.
    /// </summary>
    public GameObject DetectShips()
    {
        GameObject detectedShip = null;
        float detectedShipDistance = Mathf.Infinity;

        Collider2D[] detects = Physics2D.OverlapCircleAll(transform.position, GameParameters.AITargetDetectionRadius);
        foreach (Collider2D detect in detects)
        {
            // Only objects on the Players layer count; only the nearest other ship is kept.
            if (detect.gameObject.layer == (int)GameController.Layers.Players && detect.gameObject.GetComponent<Ship>() != null)
            {
                // Squared distances suffice for choosing the nearest and avoid a square root.
                float curDetectShipDistance = (detect.transform.position - transform.position).sqrMagnitude;
                if (curDetectShipDistance < detectedShipDistance && detect.gameObject != this.gameObject)
                {
                    detectedShip = detect.gameObject;
                    detectedShipDistance = curDetectShipDistance;
                }
            }
        }

        return detectedShip;
    }

    /// <summary>
    /// True if any forward ray hits: centre and wing rays against asteroids, plus a centre ray of a
    /// different length against ships.
    /// </summary>
    public bool DetectObstacle()
    {
        List<RaycastHit2D> hit_ray = new List<RaycastHit2D>();
        hit_ray.Add(Physics2D.Raycast(transform.position, transform.up, GameParameters.AIAsteroidDetectionDistance, AsteroidMask));
        hit_ray.Add(Physics2D.Raycast(LeftWing.position, transform.up, GameParameters.AIAsteroidDetectionDistance, AsteroidMask));
        hit_ray.Add(Physics2D.Raycast(RightWing.position, transform.up, GameParameters.AIAsteroidDetectionDistance, AsteroidMask));
        // With the clone active, its wings widen the checked path.
        if (hasCloneBuff)
        {
            hit_ray.Add(Physics2D.Raycast(ClonedShipInfo.LeftWing.position, transform.up, GameParameters.AIAsteroidDetectionDistance, AsteroidMask));
            hit_ray.Add(Physics2D.Raycast(ClonedShipInfo.RightWing.position, transform.up, GameParameters.AIAsteroidDetectionDistance, AsteroidMask));
        }

        hit_ray.Add(Physics2D.Raycast(transform.position, transform.up, GameParameters.AIOtherShipDetectionDistance, ShipMask));

        if (hit_ray.Exists(x => x.collider != null))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns 0 when clear; otherwise a side, 1 or 2, picked once at random and kept until the
    /// path clears.
    /// </summary>
    public int SetAvoidanceDirection()
    {
        if (DetectObstacle())
        {
            if (AvoidCollisionDirection == 0)
            {
                // The integer Range excludes its maximum, so this yields 1 or 2.
                AvoidCollisionDirection = UnityEngine.Random.Range(1, 3);
                return AvoidCollisionDirection;
            }
            else
            {
                return AvoidCollisionDirection;
            }
        }
        else
        {
            AvoidCollisionDirection = 0;
            return AvoidCollisionDirection;
        }
    }

    /// <summary>
    /// True only when the first ship collider on the forward ray within AIFireRange is the target,
    /// so another ship in between blocks the shot.
    /// </summary>
    private bool TargetInSight()
    {
        if (MyTarget != null)
        {
            RaycastHit2D hit_ray = new RaycastHit2D();

            hit_ray = Physics2D.Raycast(transform.position, transform.up, GameParameters.AIFireRange, ShipMask);

            if (hit_ray.collider != null && hit_ray.collider.gameObject == MyTarget.gameObject)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Picks a new random action every 0.5–1.5 s of fixed time and stores the command in AIocc.
    /// </summary>
    public void PlaceholderAI()
    {
        if (Time.fixedTime >= TimeOfNextAction)
        {
            TimeOfNextAction = Time.fixedTime + UnityEngine.Random.Range(0.5f, 1.5f);

            bool accelerateShip = false;
            bool rotateRight = false;
            bool rotateLeft = false;
            bool shoot = false;

            // Values 0 to 6: thrust-only actions are weighted twice (0 and 5), and 6 falls to
            // default, which only shoots.
            int action = UnityEngine.Random.Range(0, 7);
            switch (action)
            {
                case 0:
                    accelerateShip = true;
                    break;
                case 1:
                    accelerateShip = true;
                    shoot = gameController.IsAIDeadly;
                    break;
                case 2:
                    rotateRight = true;
                    shoot = gameController.IsAIDeadly;
                    break;
                case 3:
                    accelerateShip = true;
                    rotateLeft = true;
                    break;
                case 4:
                    accelerateShip = true;
                    rotateRight = true;
                    break;
                case 5:
                    accelerateShip = true;
                    break;
                default:
                    shoot = gameController.IsAIDeadly;
                    break;
            }

            ObjectControlCommand.ThrusterStateEnum thruster = accelerateShip ? ObjectControlCommand.ThrusterStateEnum.Forward : ObjectControlCommand.ThrusterStateEnum.Neutral;

            // With a target, the random shoot choice is replaced by the line-of-sight test.
            if (MyTarget != null && gameController.IsAIDeadly)
            {
                shoot = TargetInSight();
            }
            AIocc = new ObjectControlCommand(SpaceObjectId, null, thruster, false, rotateRight, rotateLeft, shoot);
        }
    }

    /// <summary>
    /// Alternating ticks during the turning phase turn the ship right or left; the straight and
    /// turning phases are timed by the two timers.
    /// </summary>
    public void VictoryBehavior()
    {
        // Stop warning the victorious player that they're about to die
        warningTextObj.SetActive(false);

        // We only want this behavior to function on the player's ship
        if (SpaceObjectId != gameController.PlayerShipID)
        {
            // Only the local player's ship performs the victory routine.
            LogHandler.LogError($"Trying to do victory dance for another ship {SpaceObjectId}");
            return;
        }
        // The routine advances once per TimeBetweenInputCheck.
        if (Time.fixedTime > TimeForNextAIPacket)
        {
            TimeForNextAIPacket = Time.fixedTime + GameParameters.TimeBetweenInputCheck;

            bool turnLeft = false;
            bool turnRight = false;
            // Phases alternate: straight for VictoryBehaviorTimerStraight, then turning for
            // VictoryBehaviorTimerTurn, and the turn direction flips when each turning phase ends.
            if (VictoryBehaviorTurning)
            {
                if (VictoryBehaviorAlternator)
                {
                    if (VictoryBehaviorTimer < Time.fixedTime)
                    {
                        VictoryBehaviorTurnRight = !VictoryBehaviorTurnRight;
                        VictoryBehaviorTurning = false;
                        VictoryBehaviorTimer = Time.fixedTime + GameParameters.VictoryBehaviorTimerStraight;
                    }

                    if (VictoryBehaviorTurnRight)
                    {
                        turnRight = true;
                    }
                    else
                    {
                        turnLeft = true;
                    }
                }
            }
            else
            {
                if (VictoryBehaviorTimer < Time.fixedTime)
                {
                    VictoryBehaviorTurning = true;
                    VictoryBehaviorTimer = Time.fixedTime + GameParameters.VictoryBehaviorTimerTurn;
                }
            }

            // The command is applied locally through HandleOcc, keeping the current thruster state
            // and never firing.
            gameController.HandleOcc(new ObjectControlCommand(SpaceObjectId,
            null,
            GetThruster(),
            false,
            turnRight,
            turnLeft,
            false,
            false), null);

            // Flipping each tick means turns are applied on every other tick of the turning phase.
            VictoryBehaviorAlternator = !VictoryBehaviorAlternator;
        }
    }

    private bool IsFreighterClose()
    {
        // Compared squared, e.g. a range of 10 becomes 100.
        float freighterAlertSqrDistance = GameParameters.FreighterCloseDistance * GameParameters.FreighterCloseDistance;
        for (int i = 0; i < GameParameters.MaxFreighters; i++)
        {
            int objectId = i + GameParameters.FreighterStartIndex;
            SpaceObject obj = gameController.AllSpaceGameObjects[objectId];
            if (obj != null)
            {
                float freighterDistance = (obj.gameObject.transform.position - transform.position).sqrMagnitude;

                if (freighterDistance < (freighterAlertSqrDistance))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Applies the server's display info: type, sprites, thruster, boost, trail preset, bullet,
    /// skin and trail textures, then sets the cosmetics flag. Enum.Parse throws if a key is not an
    /// enum member name.
    /// </summary>
    private void ShipCosmeticSetup()
    {
        // translate setup to variables
        if (String.IsNullOrEmpty(myDisplayInfo.ShipTypeKey))
        {
            LogHandler.LogError($"Invalid null or empty ship type for spaceObject {SpaceObjectId}");
            return;
        }
        // important for sorting and such
        shipType = Array.IndexOf(shipTypes, myDisplayInfo.ShipTypeKey);

        if (shipType < 0)
        {
            LogHandler.LogError($"Unable to find ship type {myDisplayInfo.ShipTypeKey} for spaceObject {SpaceObjectId}");
            shipType = 0;
        }

        // ship and shield sprite
        if (AssetLabeler.instance.ShipSpriteLabelsDict.ContainsKey(myDisplayInfo.ShipTypeKey))
        {
            ClonedShipInfo.renderer.sprite = myRenderer.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[myDisplayInfo.ShipTypeKey];
        }
        else // assume we're not transmitting this info in time
        {
            LogHandler.LogError($"Missing {myDisplayInfo.ShipTypeKey} from ShipSpriteLabelsDict for ship {SpaceObjectId} skipping ShipCosmeticSetup()");
            ShipCosmeticsInitialized = true; //just exit out
            return;
        }
        // The shield sprite comes from shipTypes[shipType], which may be the fallback type 0.
        myShieldRenderer.sprite = AssetLabeler.instance.ShieldSpriteLabelsDict[shipTypes[shipType]];
        ClonedShipInfo.myShieldRenderer.sprite = AssetLabeler.instance.ShieldSpriteLabelsDict[shipTypes[shipType]];
        mapMarker.GetComponent<SpriteRenderer>().sprite = AssetLabeler.instance.ShipSpriteLabelsDict[myDisplayInfo.ShipTypeKey];

        // display info selections
        ThrustSelection = (ThrustTypes)Enum.Parse(typeof(ThrustTypes), myDisplayInfo.ShipThrusterKey);
        // Drives the animators' "thrustType"; Update notices the change and re-applies offsets.
        ThrustType = (int)ThrustSelection;

        // Becomes "boostType" for SetBoostAnimator.
        BoostType = (int)Enum.Parse(typeof(BoostTypes), myDisplayInfo.ShipBoosterKey);

        // Rebuild the ion trail preset
        IonTrailRenders = null;
        // Clearing the cache beforehand makes SetTrailPreset rebuild it, which the texture loops
        // below need.
        SetTrailPreset(shipType);

        BulletSelection = (BulletTypes)Enum.Parse(typeof(BulletTypes), myDisplayInfo.ShipBulletKey);
        BulletType = (int)BulletSelection;

        // apply animation info
        Texture2D ShipSkinTexture = null;
        // The material is copied before setting "Skin", so other ships keep their look.
        if (AssetLabeler.instance.ShipTextureLabelsDict.TryGetValue(myDisplayInfo.ShipSkinKey, out ShipSkinTexture))
        {
            Material material = myRenderer.material;
            material = new Material(material);
            material.SetTexture("Skin", ShipSkinTexture);
            ClonedShipInfo.renderer.material = myRenderer.material = material;
        }
        // A trail key equal to the skin key makes the trails use the skin texture.
        if (myDisplayInfo.ShipIonTrailKey == myDisplayInfo.ShipSkinKey)
        {
            foreach (TrailRenderer t in IonTrailRenders)
            {
                var mat = new Material(t.material);
                mat.SetTexture("_BaseMap", ShipSkinTexture);
                t.material = mat;
            }
        }
        Texture2D IonTexture = null;
        // Each trail gets its own material copy with the ion texture.
        if (AssetLabeler.instance.IonTrailLabelsDict.TryGetValue(myDisplayInfo.ShipIonTrailKey, out IonTexture))
        {
            foreach (TrailRenderer t in IonTrailRenders)
            {
                var mat = t.material;
                mat = new Material(mat);
                mat.SetTexture("_BaseMap", IonTexture);
                t.material = mat;
                // Repeat-wrapped textures tile along the trail; any other wrap mode stretches over
                // its length.
                if (IonTexture.wrapMode == TextureWrapMode.Repeat)
                {
                    t.textureMode = LineTextureMode.Tile;
                }
                else
                {
                    t.textureMode = LineTextureMode.Stretch;
                }
            }
        }

        // Reapplies the base alpha to the new trail materials.
        SetIonTrailerOpacity();
        ShipCosmeticsInitialized = true; // done, can start game
    }

    /// <summary>
    /// Delta = min + (max − min) × progress × playerRatio, e.g. min 2, max 6 and progress 0.5 with
    /// ratio 1 give 4.
    /// </summary>
    public float CubicBezier()
    {

        // timePercent runs 0–1, because Rotate caps timeRotating at ShipRotationTimeToMax.
        float timePercent = timeRotating / GameParameters.cShipRotationInfo.ShipRotationTimeToMax;

        float objProgresion = GameParameters.cShipRotationInfo.GetProgression(timePercent);

        float playerRatio = 1f;
        if (IsOneAndOnlyPlayerShip)
        {
            // Only the local player's sensitivity applies: (sensitivity + 0.5) ^ factor, so a
            // sensitivity of 0.5 gives a ratio of 1.
            playerRatio = Mathf.Pow(PersistentData.ShipSensitivity + 0.5f, GameParameters.cShipRotateSliderFactor); //Exponential growth
        }

        return (GameParameters.cShipRotationInfo.ShipMinRotateDelta + (GameParameters.cShipRotationInfo.ShipMaxRotateDelta - GameParameters.cShipRotationInfo.ShipMinRotateDelta) * objProgresion * playerRatio);
    }

    /// <summary>
    /// Sustained turning in one direction accelerates along the progression curve; a change of
    /// direction, or None, restarts at 0.
    /// </summary>
    protected override void Rotate(RotationDirection direction)
    {
        if ((currentRotationDirection == direction) && (direction != RotationDirection.None))
        {
            timeRotating += Time.fixedDeltaTime;
            if (timeRotating > GameParameters.cShipRotationInfo.ShipRotationTimeToMax)
            {
                timeRotating = GameParameters.cShipRotationInfo.ShipRotationTimeToMax;
            }
        }
        else
        {
            timeRotating = 0;
        }
        currentRotationDirection = direction;

        // Right gives positive speed, Left negative, and None zero.
        rotateSpeed = ((direction == RotationDirection.Right) ? 1 : ((direction == RotationDirection.Left) ? -1 : 0)) * CubicBezier();
    }

    /// <summary>
    /// Stores the thruster state, drives sound and both thruster animations, sets trail emission,
    /// and swings the thruster sprites with the turn input.
    /// </summary>
    public override void HandleThruster(ObjectControlCommand.ThrusterStateEnum thrusterState, bool rotateRight = false, bool rotateLeft = false)
    {
        ThrusterState = thrusterState;
        // Thrusters count as on only when animations are enabled and the state is not Neutral.
        bool ThrusterOn = GameParameters.ThrusterAnimationsActive && thrusterState != ObjectControlCommand.ThrusterStateEnum.Neutral;
        PlayThrustSoundInLoop(ThrusterOn);
        ActivateDeactivateThruster(ThrustAnim, ThrusterOn);
        ActivateDeactivateThruster(ClonedShipInfo.ThrustAnim, ThrusterOn);

        // Trails emit exactly while the main thruster animation is active.
        if (IonTrailRenders != null)
        {
            foreach (TrailRenderer t in IonTrailRenders)
            {
                t.emitting = ThrustAnim.activeSelf;
            }
        }
        if (GameParameters.ThrustersRotate && ThrusterOn)
        {
            ThrustRotate(ThrustAnim);
            if (hasCloneBuff)
            {
                ThrustRotate(ClonedShipInfo.ThrustAnim);
            }
        }

        // Steering swings the thruster by ThrusterRotationSpeed per second, up to
        // ThrusterRotationAmount from its default; with no steering it eases back toward the
        // default.
        void ThrustRotate(GameObject thrustAnimation)
        {
            // the amount of rotation to do this frame
            if (rotateLeft && thrustAnimation.transform.localEulerAngles.z > ThrusterDefaultRotation - GameParameters.ThrusterRotationAmount)
            {
                thrustAnimation.transform.Rotate(0,
                                                                   0,
                                                                   GameParameters.ThrusterRotationSpeed * -Time.deltaTime,
                                                                   Space.Self);
            }

            if (rotateRight && thrustAnimation.transform.localEulerAngles.z < ThrusterDefaultRotation + GameParameters.ThrusterRotationAmount)
            {
                thrustAnimation.transform.Rotate(0,
                                                                   0,
                                                                   GameParameters.ThrusterRotationSpeed * Time.deltaTime,
                                                                   Space.Self);
            }
            if (rotateRight == false && rotateLeft == false)
            {
                if (thrustAnimation.transform.localEulerAngles.z < ThrusterDefaultRotation)
                {
                    thrustAnimation.transform.Rotate(0,
                                                        0,
                        GameParameters.ThrusterRotationSpeed * Time.deltaTime,
                                                        Space.Self);
                }
                else if (thrustAnimation.transform.localEulerAngles.z > ThrusterDefaultRotation)
                {
                    thrustAnimation.transform.Rotate(0,
                                                                                             0,
                        GameParameters.ThrusterRotationSpeed * -Time.deltaTime,
                                                                                             Space.Self);
                }
            }
        }
    }

    /// <summary>
    /// SetActive is called only when the desired state differs from activeInHierarchy; a warning
    /// follows if activation did not stick.
    /// </summary>
    private void ActivateDeactivateThruster(GameObject thruster, bool thrusterOn)
    {
        if (thrusterOn != thruster.activeInHierarchy)
        {
            thruster.SetActive(thrusterOn);
            if (thrusterOn && thruster.activeSelf == false)
            {
                LogHandler.LogWarning($"Could not activate thruster {SpaceObjectId}");
            }
        }
    }

    /// <summary>
    /// Half-open range [ShipsSpectatorsOnlyStartIndex, start + bMaxExtraSpectators).
    /// </summary>
    public static bool IsShipSpectatorOnly(int SpaceObjectId)
    {
        return SpaceObjectId >= GameParameters.ShipsSpectatorsOnlyStartIndex && SpaceObjectId < GameParameters.ShipsSpectatorsOnlyStartIndex + GameParameters.bMaxExtraSpectators;
    }

    /// <summary>
    /// The bounds check precedes the array access; an inactive ship counts as not alive.
    /// </summary>
    public static bool IsShipAlive(int SpaceObjectId)
    {
        return SpaceObjectId >= 0 && SpaceObjectId < GameParameters.MaxShips && gameController.AllSpaceGameObjects[SpaceObjectId] != null && gameController.AllSpaceGameObjects[SpaceObjectId].gameObject.activeSelf;
    }

    public static bool IsShipPlayerOrAI(int SpaceObjectId)
    {
        return IsShipAI(SpaceObjectId) || IsShipPlayer(SpaceObjectId);
    }

    /// <summary>
    /// The upper bound is inclusive, e.g. a start index of 20 accepts ids 0 through 20.
    /// </summary>
    public static bool IsShipPlayerOrSpectateOnly(int SpaceObjectId)
    {
        return SpaceObjectId >= 0 && SpaceObjectId <= GameParameters.ShipsSpectatorsOnlyStartIndex; // index IS part of validity range
    }

    /// <summary>
    /// Half-open range [ShipsAiStartIndex, start + MaxAiShips).
    /// </summary>
    public static bool IsShipAI(int SpaceObjectId)
    {
        return SpaceObjectId >= GameParameters.ShipsAiStartIndex && SpaceObjectId < GameParameters.ShipsAiStartIndex + GameParameters.MaxAiShips;
    }

    /// <summary>
    /// Player ids are 0 up to but not including MaxPlayerShips.
    /// </summary>
    public static bool IsShipPlayer(int SpaceObjectId)
    {
        return SpaceObjectId >= 0 && SpaceObjectId < GameParameters.MaxPlayerShips;
    }

    // what spectator if any is following spaceObjectId?
    public static int FindSpectatorForId(int spaceObjectId)
    {
        LogHandler.Assert(false, "Must be server to FindSpectatorForId");
        // Returns the first living ship whose spectators include the id.
        for (int i = 0; i < GameParameters.MaxShips; i++)
        {
            if (IsShipAlive(i))
            {
                SpaceObject other = gameController.AllSpaceGameObjects[i];
                if (other.HasSpectator && other.Spectators.Contains(spaceObjectId))
                {
                    return i;
                }
            }
        }
        return -1; // nobody is spectating us
    }
}
