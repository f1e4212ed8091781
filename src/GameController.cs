/*
 * Runs the client side of a networked space match from one MonoBehaviour that other scripts reach
 * through its static instance. Awake checks that menu setup already ran, then sizes per-slot
 * arrays from GameParameters. FixedUpdate steps matchmaking and creates the NetworkClient once a
 * server is ready. On timers it then sends the local ship's state, pings and keep-alives, and
 * watches for server silence. Server commands arrive in HandleOcc: on CreateShip it seeds
 * UnityEngine.Random and builds the map, and from each newer SyncClients snapshot it reconciles
 * ships, freighters, asteroids, crystals and stats. Every world object lives in
 * AllSpaceGameObjects, addressed by index ranges taken from GameParameters.
 */
using Assets.Scripts;
using Byn.Awrtc;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Assets.Scripts.GameParameters;
using static Assets.Scripts.ObjectControlCommand;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using static Buff;

/// <summary>
/// Awake stores the live controller in the static instance and gives SpaceObject.gameController the
/// same reference, so both must point at this object before any ship code runs.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Target of the server-side wrappers such as SendNameset, SendEndGame, RequestFireEvent and
    /// the TransmitCmd and TransmitMessage methods.
    /// </summary>
    private NetworkServer server;
    /// <summary>
    /// Created lazily in FixedUpdate once Matchmaker reports a ready server. TransmitOcc2Server and
    /// TransmitString drop their message while it is null.
    /// </summary>
    private NetworkClient client;

    public const string Developer = "RalvoRix";

    public int LastPingDuration { get; set; }
    public const string DefaultIP = "203.0.113.10";
    public const string DefaultPort = "8888";

    [Header("Prefabs")]
    public OneShotSound OneShotSoundPrefab;
    public GameObject BulletHitPrefab;
    public GameObject ShipDeathPrefab;
    public GameObject SpawnPrefab;
    public HealthCrystal HealthCrystalPrefab;
    public Buff BuffPrefab;
    public GameObject KillfeedItemPrefab;
    public GameObject[] AsteroidPrefabs;
    public GameObject AsteroidExplosionPrefab;
    public GameObject FreighterPrefab;

    public GameObject ShipObjectPrefab;
    public GameObject StarPrefab;

    //Fixed timesteps
    public const double FPS30 = 1f / 30f;
    /// <summary>
    /// Each step is computed in float and then widened to double; for example, 1f / 25f gives 0.04
    /// seconds per step.
    /// </summary>
    public const double FPS25 = 1f / 25f;
    public const double FPS20 = 1f / 20f;
    public const double FPS15 = 1 / 15f;
    public const double FPS10 = 1 / 10f;
    public const double FPS7 = 1 / 7f;
    public const double FPS3 = 1 / 3f;

    [Header("GameSessionVariables")]
    public float TimeToGameStart = -1f;
    /// <summary>
    /// Fixed-time deadline for the next SendSyncPositionToServer call. Zero makes the first send
    /// happen on the first tick after the client exists.
    /// </summary>
    public float TimeToSendClientPosition = 0;
    /// <summary>
    /// Seed taken from the CreateShip command and carried in the commands PlaceNewShip builds, so
    /// clients that build the map from it draw the same random sequence.
    /// </summary>
    public static int RandomGeneratorSeed = 0;
    public static bool DisplayHealth = false;
    /// <summary>
    /// Placeholder count until UpdatePlayersAlive or a sync snapshot writes the real number of
    /// living ships.
    /// </summary>
    public int ShipsAlive = 10;
    public bool gameOver = false;

	/// <summary>
	/// Single table for every world object. Ships start at 0, and freighters, asteroids and
	/// crystals begin at the start indexes in GameParameters. Awake sizes it to MaxSpaceObjects,
	/// and a null slot means nothing exists there.
	/// </summary>
	public SpaceObject[] AllSpaceGameObjects;
    /// <summary>
    /// One flag per ship slot, set by CreateShip. Outside pregame, a second create for a flagged
    /// slot is ignored.
    /// </summary>
    public bool[] ShipsCreatedOnce;
    /// <summary>
    /// Initial asteroid states; entry i belongs to slot AsteroidStartIndex + i and is read back by
    /// ActivateAsteroids.
    /// </summary>
    public SpaceObjedctStatusClass[] AllAsteroidsSpawnInfo;
	private CameraFollow CameraFollowObj;
    public int SpectatorsCount = -1;

    public string[] PlayerNames; //name + translations

    public Vector2 myStartingSpot = Vector2.zero;

    //Communicated from the server periodically
    public string[] PlayerLongNames; //name + alldata used by server, not by clients

    /// <summary>
    /// (kills, wins) per ship slot, parsed from the name set. -1 means the entry lacked those
    /// fields.
    /// </summary>
    public (int, int)[] LifetimeStats;//Kills, Wins
    public string[] PlayerPlayfabIDs;
    public List<KillInfo> KillHistory;
    /// <summary>
    /// Kill count last passed to StatisticHandler for each slot, so UpdatePlayersKillStat reports
    /// only the increase since then.
    /// </summary>
    public int[] PlayerLastKillStatReported;

    public ShipTemplate[] ShipDisplayInfos;
    
    public int WinnerId = -1;
    public int BountySpaceObjectId = -1;//the spaceObject.id array index for the current bounty/bounties.
	/// <summary>
	/// FixedUpdate compares this with Time.fixedTime; a gap longer than
	/// TimeBetweenClientRealizesItsdisconnected counts as a lost server.
	/// </summary>
	public float LastMsgReceived = 0;
    public float LastSyncSent = 0;
    public float LastDeadAsteroidSyncSent = 0;
    private int MaxDeadAsteroids = 0;
    private float TimeNextStatsSend = 0;
    private float TimeNextCrystalsSend = 0;
    private float LastAsteroidRespawnCheck = 0;
    public bool IsAIDeadly = true;
    public bool IsAIactive = true;
    /// <summary>
    /// Per ship slot, as sent by the server. PlayerNotSeenYetFromServer marks a slot with no
    /// recorded death. HandleOcc reads any other value as the id of whatever killed that ship.
    /// </summary>
    public int[] ActiveShips = null;
    
    private float TimeToStartZoneShrink = 0;

    TextAsset[] NameLists;
	public float NextTimeSyncDebugInfo = 0;
	public int LastAsteroidIdSent = 0;
    public const bool GameIsClient = true;
    public const bool GameIsServer = false;
    public const bool GameUsingPlayFabServer = true;
    public int CameraFollowID = 0;
    /// <summary>
    /// -1 until SetPlayerShipNumber arrives. Many paths index AllSpaceGameObjects with it, so they
    /// depend on that command having been handled.
    /// </summary>
    public int PlayerShipID = 0;
    public int SpectatingId = -1;
    public bool GameStarted = false;
    /// <summary>
    /// On clients this is derived from each sync's DoomModeInfo; EndGame forces it on.
    /// </summary>
    public bool DoomMode = false;
    public float GameStartedTimeStamp = 0;
    public float GameStartedRealTimeStamp = 0;
    public float GameEndedTimeStamp = 0;
    /// <summary>
    /// Flipped by RequestPauseGameToggle. While it is set and doom is off, Update pushes
    /// TimeToDoomMode forward.
    /// </summary>
    public static bool PauseGame = false;
    public List<Vector2> ShipSpawnPositions = new List<Vector2>();
    public bool InPregame = false;
    public bool myPlayerAlive = false;

    /// <summary>
    /// Set to null in Awake and ResetBounties; nothing else shown assigns it.
    /// </summary>
    [NonSerialized][HideInInspector] public int[] Bounties;

    /// <summary>
    /// Start position for each ship slot, filled by SetupAllShipsLocations and used by PlaceNewShip
    /// when neither the AI nor the freighter rule places the ship.
    /// </summary>
    private Vector2[] AllShipsStartLocations;
    private Image HealthBarImage;
    private Image ShieldBarImage;
    private Image BoostBarImage;
    private GameObject EnergyBar;
    private GameObject WarningTextObject;
    public int LeaderboardLowestKills = 0;
    private float TimeForNextClientKeepAlive = 0;
    private float TimeForNextServerKeepAlive = 0;
    private float TimeForNextClashCashExpirationUpdate = 0;
    private float TimeForNextClientPing = 0;
    public PlayerStatsClass PlayerStats;
    private bool[] debugFlagSet = new bool[GameParameters.MaxAiShips];
    public GameObject countdownTextObj;
    private TextMeshProUGUI countdownText;

    /// <summary>
    /// Boundary objects whose BoxCollider2D and layer ToggleEdgeCollision switches together.
    /// </summary>
    [SerializeField] GameObject[] EdgeObjects = null;
	/// <summary>
	/// Highest sync sequence accepted from the server. HandleOcc drops snapshots at or below it, so
	/// the -1 start lets sequence 0 through.
	/// </summary>
	public int LastSyncSequenceNumberFromServer = -1;

    /// <summary>
    /// Last sequence stamped on an outgoing sync; SendSyncPositionToServer never lets it fall below
    /// 1.
    /// </summary>
    public int LastSyncSequenceNumberToServer = -1;
    private int[] ClientsLastSequenceNumber;
    /// <summary>
    /// FixedUpdate sets this once doom mode runs outside pregame with more than one ship alive.
    /// UpdatePlayersAlive needs it before ending the match, so a count of one cannot end the game
    /// before doom starts.
    /// </summary>
    [HideInInspector] public bool CanDeclareVictory = false;
    [HideInInspector] public bool HaveUpdatedLeaderboardThisMatch = false;
    private float TimeToDisconnectAllFromServer = float.MaxValue;
    private float TimeToCheckRespawn = 0;
    /// <summary>
    /// Respawn seconds for the local ship, copied from the RespawnTimers of each sync.
    /// </summary>
    public int CountDownToShipRespawn = 0;
    /// <summary>
    /// Unscaled-time deadline for doom mode. Awake parks it a year ahead; StartTheGame, each sync
    /// and RequestDoomMode set real values.
    /// </summary>
    public float TimeToDoomMode = 0;
    public BroadcastInput broadcastInput;
    private float TimeNextBountyUpdate = 0;
	private static int MaxActiveAsteroids = 0;
    /// <summary>
    /// Index within the freighter range that GotoFreighter last used. -1 makes the first search
    /// start at freighter 0, and being static it survives scene reloads.
    /// </summary>
    private static int LastfreighterWarpedTo = -1;
    private ObjectControlCommand LastCommandSentToServer;
    public int PositionSeqNumber = 0;
    private bool Top3StatsDone = false;
    private bool Top10StatsDone = false;
    public Status status;
    /// <summary>
    /// Assigned in Awake; Status, RespawnShip and other scripts find the live controller through
    /// it.
    /// </summary>
    public static GameController instance = null;

    /// <summary>
    /// Reads the local ship's slot, so PlayerShipID must be a valid index with a ship present.
    /// </summary>
    public bool MyPlayerWaitingToRespawn
    {
        get
        {
            return AllSpaceGameObjects[PlayerShipID].WaitingToRespawn;
        }
    }
	/// <summary>
	/// Awake copies these from PersistentData.
	/// </summary>
	public static string ServerIP = "";
    public static int ServerPort = 0;
    public static bool LockShipView = true;

    public static float TimeReportThrottles = 0f;
    public static byte[] EndMessage = new byte[] { 1, 2, 3, 4, 5 };

    public static bool GameParametersSetup = false;
    public static bool ClientAutoMode = false;

    /// <summary>
    /// Builds the debug status line shown through UIHandler. Each property setter ignores a write
    /// of the current value and otherwise redraws the text.
    /// </summary>
    public class Status
    {
        private bool gameliftStatus = false; 
        private int numConnected = 0;
        private bool connected = false;
        /// <summary>
        /// Controller passed to the constructor. SetStatusText reads PlayerShipID from this field,
        /// while its null test checks the static GameController.instance.
        /// </summary>
        GameController instance;
        public string playerName_;//captured from the player for diagnostics
        public Status(GameController controller)
        {
            instance = controller;
        }
        public void Start()
        {
            SetStatusText();
        }
        public bool GameliftStatus
        {
            get { return gameliftStatus; }
            set
            {
                if (gameliftStatus == value) return;
                gameliftStatus = value;
                SetStatusText();
            }
        }
        public int NumConnected
        {
            get { return numConnected; }
            set
            {
                if (numConnected == value) return;
                numConnected = value;
                SetStatusText();
            }
        }
        public bool Connected
        {
            get { return connected; }
            set
            {
                if (connected == value) return;
                connected = value;
                SetStatusText();
            }
        }

        /// <summary>
        /// Joins the debug key legend, a mode tag, and either the local ship id or DISCONNECTED
        /// with the stored player name. The text is sent only when the static controller and
        /// UIHandler.uIHandler both exist.
        /// </summary>
        public void SetStatusText()
        {
            string gameliftText = gameliftStatus ? "GAMELIFT | " : "LOCAL | ";
            
            if(GameController.instance != null)
            {
                string debugKeysText =   "1-Redzone, 2-Center, 3-AI toggle, 4-AI Pcfist, 5-Crystl\n";
                debugKeysText    +=      "6-Gofr, 7-Frghtr, 8-Bnty, 9-Btrst, B-Msg, D-Doom, H-Tag, \n";
                debugKeysText    +=      "K-Kilme, S-Scroll, O-God, R-Rndm, X-O+R, L-SendLog\n";
                debugKeysText    +=      "P-Paus,T-kilWbRTC,U-UI,W-Watch,X-Plr,Z-ShpLck,Kypd#-Buf\n";
                debugKeysText    +=      "end-Endsrv,~ is CLS, Use CTL-ALT | ";

                string connectionText = connected ? "ID " + instance.PlayerShipID.ToString() : "DISCONNECTED";

                if (UIHandler.uIHandler != null)
                {
                    UIHandler.uIHandler.ChangeCustomText(debugKeysText + gameliftText + connectionText + " " + PersistentData.MyPlayerName);
                }
            }
            
        }
    }
    /// <summary>
    /// These values are compared directly with GameObject.layer, so each must equal the project's
    /// layer index of the same name.
    /// </summary>
    public enum Layers
    {
        IgnoreBullets = 8,
        Bullets = 9,
        Stars = 10,
        IgnorePlayers= 11,
        Players = 12,
        Zone = 13,
        Nametags = 14,
        Asteroids = 15,
        Crystals= 16,
        Backgorund =17,
        Hidden = 30,
        ForegroundUI = 31
    }

    /// <summary>
    /// Requires ControlCenter to have woken and GameParameters to be set up, because every array
    /// below is sized from those constants after UpdateConstants refreshes them.
    /// </summary>
    public void Awake()
    {
        LogHandler.Log("GameController Awake");
        LogHandler.Log($"Universal Timestamp: {DateTime.Now.ToUniversalTime()}  Local: {DateTime.Now.ToLocalTime()}  GameController Awake.");
        Bounties = null;
        if(ControlCenter.ControlCenterAwoke && GameParametersSetup)
        {
            GameParameters.UpdateConstants();
        }
        else
        {
            LogHandler.LogError("Control Center must run before GameController! Did you start in Menu scene?");
            // On a first launch straight into this scene, the menu is marked as run and loaded so
            // that setup happens there; the return skips all allocation below.
            if (!PersistentData.HasMenuRunAtLeastOnce)
            {
                if (SceneManager.GetActiveScene().buildIndex != UIHandler.MenuSceneIndex)
                {
                    LogHandler.LogWarning("Starting MenuScene as it hasn't been run once.");
                    PersistentData.HasMenuRunAtLeastOnce = true;

                    SceneManager.LoadScene(UIHandler.MenuSceneIndex);
                    return;
                }
                else
                {
                    // Already in the menu scene: only the flag is set, and the application quits
                    // below.
                    PersistentData.HasMenuRunAtLeastOnce = true;
                }
                
            }
            Application.Quit(); // as opposed to Exit() , which returns control to the calling function
            
            return;
        }
        LogHandler.Log($"GameController AWAKE for up to {GameParameters.MaxShips} players and {GameParameters.MaxAsteroids} asteroids");
        AllShipsStartLocations = new Vector2[GameParameters.MaxShips];
        TimeToDisconnectAllFromServer = float.MaxValue;
		// Published before any lookup can happen; SpaceObject reaches the controller through its
		// own static copy.
		instance = this;
        SpaceObject.gameController = instance;
        GameStarted = false;
        DoomMode = false;
        InPregame = false;
        myPlayerAlive = false;
        gameOver = false;
        CanDeclareVictory = false;
        TimeToCheckRespawn = 0;
        LastAsteroidRespawnCheck = 0;
        LastSyncSequenceNumberFromServer = -1;
        LastSyncSequenceNumberToServer = -1;
        TimeToGameStart = -1;
        ActiveShips = null;
        WinnerId = -1;
        ClearAllClientsSyncSeqNos();
        ShipsAlive = 10;
		// One year in seconds, so doom cannot trigger before StartTheGame or a sync supplies the
		// real deadline.
		TimeToDoomMode = Time.unscaledTime + (365f * 24f * 60f * 60f);
        TimeToSendClientPosition = 0;
        PauseGame = false;
        PlayerStats = new PlayerStatsClass();
        ShipsCreatedOnce = new bool[GameParameters.MaxShips];
        ResetShipsCreatedOnce();

        PlayerNames = new string[GameParameters.MaxShips];
        PlayerLongNames = new string[GameParameters.MaxShips];

        LifetimeStats = new (int, int)[GameParameters.MaxShips];
        PlayerPlayfabIDs = new string[GameParameters.MaxShips];
        ShipDisplayInfos = new ShipTemplate[GameParameters.MaxShips];

        PlayerLastKillStatReported = new int[GameParameters.MaxShips];
        KillHistory = new List<KillInfo>(GameParameters.MaxShips);
        TimeForNextClientKeepAlive = 0;
        TimeForNextServerKeepAlive = 0;
        TimeForNextClashCashExpirationUpdate = 0;
        TimeForNextClientPing = 0;
        TimeNextStatsSend = 0;
        TimeNextCrystalsSend = 0;
        // countdownTextObj must be assigned in the inspector; its TextMeshProUGUI shows the
        // pregame countdown.
        countdownText = countdownTextObj.GetComponent<TextMeshProUGUI>();
        PlayerShipID = -1;
        SpectatingId = -1;
        LastMsgReceived = Time.fixedTime; //set it here so we don't get a false lost from server detector before we have heard anyting
        client = null;

        // Keeps the game running while the window is unfocused, so the fixed-step networking keeps
        // ticking.
        Application.runInBackground = true;
        ServerIP = PersistentData.ServerIP;
        ServerPort = PersistentData.ServerPort;
        LogHandler.Log($"(old not used?) GameControlller current Ip:Port is {ServerIP}:{ServerPort}");
        LogHandler.Log($"Server IP: {ServerIP}");

        if (status == null)
        {
            status = new Status(instance);
        }
        AllSpaceGameObjects = new SpaceObject[GameParameters.MaxSpaceObjects];

        // The HUD references found below are handed to each ship created in HandleOcc, and
        // VictoryWeWon checks them for null before hiding them.
        var camObj = GameObject.Find("/Main Camera");
        CameraFollowObj = camObj.GetComponent<CameraFollow>();
        if (CameraFollowObj == null)
        {
            LogHandler.LogError("Couldn't find the main camera");
        }

        HealthBarImage = GameObject.Find("HealthBar").GetComponent<Image>();
        if (HealthBarImage == null)
        {
            LogHandler.LogError("Couldn't find the HealthBarImage background");
        }

        ShieldBarImage = GameObject.Find("ShieldBar").GetComponent<Image>();
        if (ShieldBarImage == null)
        {
            LogHandler.LogError("Couldn't find the ShieldBarImage background");
        }

        BoostBarImage = GameObject.Find("BoostBar").GetComponent<Image>();
        if (BoostBarImage == null)
        {
            LogHandler.LogError("Couldn't find the BoostBarImage background");
        }

        EnergyBar = GameObject.Find("EnergyBarBackground");
        if (EnergyBar == null)
        {
            LogHandler.LogError("Couldn't find the energy bar");
        }

        WarningTextObject = GameObject.Find("WarningText");
        if (WarningTextObject == null)
        {
            LogHandler.LogError("Couldn't find the warning text object.");
        }

        // Begins server selection; FixedUpdate steps the Matchmaker state machine until
        // ServerReady is true.
        Matchmaker.StartPickingServer();
    }
	//Load all of the game objects
	public void Start()
    {
        // Runs after Awake. It shows the loading UI, fills the version label, clears messages left
        // by an earlier session and sets frame and physics timing.
        LogHandler.Log("GameController START");
        if (status == null)
        {
            status = new Status(this);
        }

        UIHandler.instance.LoadingUI(true);

        GameObject VersionDisplay = GameObject.Find("VersionDisplay");
        if(VersionDisplay!= null)
        {
            TMP_Text displayText = VersionDisplay.GetComponent<TMP_Text>();
            if(displayText != null)
            {
                displayText.SetText("FinalPilot.126.1g(126.1g)", true);             
            }
            else
            {
                LogHandler.LogError("Unable to set version info! VersionDisplayText null ");
            }
        }
        else
        {
            LogHandler.LogError("Unable to set version info! VersionDisplay null ");
        }
        
       


        // Clears messages a previous session may have left for the menu scene.
        PersistentData.ErrorMessageForMenu = string.Empty;
        PersistentData.ErrorMessageForClashForCash = string.Empty;
        ClearAllClientsSyncSeqNos();
        // Frame rate is left uncapped with vsync off, and physics runs at TimeBetweenPhysicsSteps.
        //reminder unity's frame rate is gated to the vertical refresh of the device by default. Enhanced surfaces mean more sensitive aiming.
        Application.targetFrameRate = -1;
        // FixedUpdate runs at this rate, so every fixed-time network timer in FixedUpdate is
        // measured in these steps.
        Time.fixedDeltaTime = GameParameters.TimeBetweenPhysicsSteps;
        QualitySettings.vSyncCount = 0;
        LogHandler.LogWarning($"targetFrameRate {Application.targetFrameRate} Fixed Physics Rate {Time.fixedDeltaTime}");
        try
		{
		}
		catch (Exception exp)
		{
			LogHandler.LogError($"Startup failed! {exp}");
		}
        // Draws the first status line once the UI is up.
        status.Start();

    }
    /// <summary>
    /// Ends every bounty: Bounties is cleared and the bounty timer is parked at float.MaxValue.
    /// Each existing ship in the player range gets the triblaster back, both in its extra buff slot
    /// and as its weapon.
    /// </summary>
    public void ResetBounties()
    {
        Bounties = null;
        LogHandler.Log($"Bounty being reset for everyone");
        TimeNextBountyUpdate = float.MaxValue;
        for(int i =0; i < GameParameters.MaxPlayerShips; i++)
        {
            Ship so = (Ship)AllSpaceGameObjects[i];
            if(so != null)
            {
                so.Buffs[ExtraBuffSlot] = BuffType.BuffTriBlaster;
                so.Weapon = WeaponSelectedEnum.Triblaster;
            }
        }

    }
    /// <summary>
    /// Per-frame work that only runs in game: it holds the doom countdown while paused, refreshes
    /// the status line and calls RespawnAsteroids.
    /// </summary>
    public void Update()
    {
		if(!UIHandler.InGame)
		{
			return;
		}
		if (PauseGame && !DoomMode)
        {
            // Adding the unscaled frame time moves the deadline forward by the paused time; a
            // deadline 60 s away is still 60 s away after a 10 s pause.
            TimeToDoomMode += Time.unscaledDeltaTime;//reset the doom timer
        }

        if (status != null)
        {
            status.SetStatusText();
        }
        RespawnAsteroids();
    }
    /// <summary>
    /// Only slots below MaxPlayerShips that ControlCenter reports as non-guest get the increment.
    /// </summary>
    public void IncrementStatForAllCurrentPlayers(StatisticHandler.StatisticEnums stat, int amount)
    {
        for (int i = 0; i < GameParameters.MaxPlayerShips; i++)
        {
            if (ControlCenter.instance.IsPlayerNonGuest(i))
            {
                StatisticHandler.IncrementPlayerStat(i, stat, amount);
            }
        }

    }

    //Communicate and advance each fixed time step
    public void FixedUpdate()
    {
		// The order matters: matchmaking, then lazy client creation, then timed sends, countdown,
		// client pump and disconnect detection. Each early return skips everything after it for
		// this tick.
		if(!UIHandler.InGame)
		{
			return;
		}
		// Steps server selection every tick until a server is ready.
		Matchmaker.PickServerStateMachine();
        if (!Matchmaker.ServerReady)
        {
            LastMsgReceived = Time.fixedTime;//count as last message heard so we don't immediately claim we've lost the server when we are looking for one.
            return;
        }
        if (client == null)
		{
			LogHandler.Log("Starting NetworkClient");
			// Created only once; returning here gives the connection a tick before any traffic.
			client = new NetworkClient(this);
            LastMsgReceived = Time.fixedTime;
            return; //give it a tick or two to connect to actual server
        }

        if(Time.fixedTime >= TimeToSendClientPosition)
        {
            // Sent over UDP on a fixed-time interval; SendSyncPositionToServer decides whether the
            // ship state qualifies for sending.
            SendSyncPositionToServer(true);
            TimeToSendClientPosition = Time.fixedTime + GameParameters.TimeBetweenClientPosSync;
        }


        // The countdown label is visible exactly while in pregame.
        countdownTextObj.SetActive(InPregame);
        if (InPregame && TimeToGameStart > 0)
        {
            // Counts down in fixed steps; with 0.02 s steps, 50 ticks remove one second. The label
            // clamps negative values to 0.
            TimeToGameStart -= Time.fixedDeltaTime;

            if (countdownText != null)
            {
                countdownText.text = $"Match Starts In <color=#7AFF9C>" + Mathf.Max(0, TimeToGameStart).ToString("0") + "</color>";
            }
        }

        if (client != null)
        {
            // Pumps the network client once per physics step, before the timed sends below.
            client.Update();

            if (Time.fixedTime >= TimeForNextClientPing)
            {
                TimeForNextClientPing = Time.fixedTime + GameParameters.TimeBetweenPings;
                client.TransmitPing();
            }

            // Keep-alives need an active WebRTC link and an assigned ship id. They use unscaled
            // time, so Time.timeScale does not change their rate.
            if (client.IsWebRtcActive && PlayerShipID >= 0 && Time.unscaledTime >=TimeForNextClientKeepAlive)
            {
                //according to the profiler unscaled time is not any more accurate then scaled time
                
                TimeForNextClientKeepAlive = Time.unscaledTime + GameParameters.cTimeBetweenClientKeepAlive;
                ObjectControlCommand occ = new ObjectControlCommand(PlayerShipID, eCommand.KeepAlive);
                TransmitOcc2Server(occ, true);
            }
            
            // With a 10 s limit and the last message at 100 s, the first tick past 110 s
            // disconnects the client and sends the player back through JoinGameFromGame.
            if (Time.fixedTime > LastMsgReceived + GameParameters.TimeBetweenClientRealizesItsdisconnected)
            {
                LastMsgReceived = float.MaxValue;//no need for more then one detection per game
                LogHandler.LogWarning(
                            $"Not heard from server in {GameParameters.TimeBetweenClientRealizesItsdisconnected} seconds. We're discconected  last sync at {LastMsgReceived}");
				if(client != null)
				{
					client.Disconnect();
				}
				UIHandler.instance.JoinGameFromGame();

            }
            
        }
        // Victory is armed only once doom mode runs with at least two ships alive outside pregame;
        // UpdatePlayersAlive will not end the match before this flag is set.
        if(!CanDeclareVictory && ShipsAlive > 1 && !InPregame && DoomMode)//Gived doom a chance to kick on before allow a victory
        {
            CanDeclareVictory = true;
        }
    }
    /// <summary>
    /// Lets other code release client resources without holding the client reference; nothing
    /// happens while no client exists.
    /// </summary>
    public void HandleClientCleanup()
    {
        if(client != null)
        {
            client.HandleCleanup();
        }
    }
    //		//we only send the 'sync objects' client authoritative stuff to the server.
    public void SendSyncPositionToServer(bool UseUDP)
    {
        // Sends the local ship's full state only when the game has started, the ship is alive
        // locally and the server has confirmed it alive through myPlayerAlive. Otherwise it logs,
        // unless the player is an authorized spectator.
        bool MyPlayerIsAlive = Ship.IsShipAlive(PlayerShipID);
        //myPlayerAlive should get set when server says it is alive or not
        if (GameStarted && MyPlayerIsAlive && myPlayerAlive)
        {
            Ship so = ((Ship)AllSpaceGameObjects[PlayerShipID]);
            Vector2 so_Position = so.GetPosition();
            AllShipsPositionsClass so_csp;

            Vector2 so_Velocity = so.GetVelocity();
            float so_angle = so.GetRotation();

            float so_spin = so.GetSpin();
            bool to_godMode = so.GodMode;

            int so_Energy = so.GetEnergy();
            float so_EnergyEarned = so.GetEnergyEarned();
            float so_Health = so.GetHealth();

            float so_shield = so.GetShield();

            ThrusterStateEnum so_thruster = so.GetThruster();
 
            // With server-authoritative buffs, the buffs and inventory go out as null, so the
            // snapshot carries no buff data of the client's own.
            so_csp = new AllShipsPositionsClass(so_Position,
                                                so_Health,
                                                so_Energy,
                                                so_EnergyEarned,
                                                so_shield,
                                                so_angle,
                                                so_Velocity,
                                                so_thruster,
                                                GameParameters.bServerAuthorityBuffs ? null : so.Buffs,
                                                so.NextBuffSlot,
                                                so.Weapon,
                                                so_spin,
                                                to_godMode,
                                                so.boosting,
                                                GameParameters.bServerAuthorityBuffs ? null : so.BuffInventory);

			ObjectControlCommand occUpdate = new ObjectControlCommand(PlayerShipID,
								so_csp,
								ThrusterStateEnum.OFF,
								false,
								false,
								false,
								false,
								false);
            // Sequence numbers start at 1 and rise by one: from the initial -1, Max(0, 1) gives 1,
            // then 2, 3 and so on.
            LastSyncSequenceNumberToServer = Math.Max(LastSyncSequenceNumberToServer + 1, 1);
            occUpdate.SetSequenceNumber(LastSyncSequenceNumberToServer);
            TransmitOcc2Server(occUpdate, UseUDP);
        }
        else if (!PersistentData.IsPlayerAuthorizedSpectator)
        {
            LogHandler.Log($"Not sending sync PlayerShipID: {PlayerShipID} GameStarted: {GameStarted} shipAlive: {MyPlayerIsAlive} myPlayerAlive: {myPlayerAlive} ");
        }
    }

    public bool IsSpectateSlotsAvailable()
    {
        return server.IsSpectateSlotsAvailable();
    }
    /// <summary>
    /// Forwards to the client; the call is skipped while no client exists.
    /// </summary>
    public void HandleDisconnect(bool ReturnToMenu = false)
    {
        if(client != null)
        {
            client.HandleDisconnect(ReturnToMenu);
        }
    }

    /// <summary>
    /// Send a request to the server to either remove or add someone from the spectating of a ship
    /// </summary>
    /// <param name="SpectateShipId">Ship id of ship want to start spectating or the current ship if will stop spectating</param>
    /// <param name="active">if false then this is a request to remove someone from spectating, true is start spectating</param>
    public void TransmitSpectator(int SpectateShipId, bool active)
    {
        LogHandler.Log($"TransmitSpectator spectator active {active}, to {SpectateShipId} for me{PlayerShipID}");
        client.TransmitSpectator(SpectateShipId, active);
    }
    
    /// <summary>
    /// Deals each ship slot its own spawn point. PlaceShipSpawns makes exactly MaxShips ring points
    /// and each pick removes its point, so the list ends empty.
    /// </summary>
    private void SetupAllShipsLocations()
    {
        LogHandler.Log("starting spawn");
        PlaceShipSpawns();
        for (int i = 0; i < GameParameters.MaxShips; i++)
        {
            // The int overload of Random.Range excludes its upper bound, so any remaining
            // position may be picked.
            var loc = UnityEngine.Random.Range(0, ShipSpawnPositions.Count);
            AllShipsStartLocations[i] = ShipSpawnPositions[loc];
            // Removing the chosen point stops two ships from sharing a start.
            ShipSpawnPositions.RemoveAt(loc);
        }
    }
    /// <summary>
    /// Setup the playfield on the client, specifically the backgorund objects adn asteroids
    /// </summary>
    private void SetupNewPlayfield()
    {
        // Ship starts are drawn before InitState, so they follow the generator's earlier state.
        // Asteroid placement comes after the seed and repeats on every client that uses the same
        // RandomGeneratorSeed.
        LogHandler.Log($"Setup new playfield with random seed{RandomGeneratorSeed}");
        LogHandler.Log("setting up playfield");
        SetupAllShipsLocations();
        UnityEngine.Random.InitState(RandomGeneratorSeed);
        PlaceAsteroids();//Moved from setup to start since it's now deterministic

		PlaceZones.instance.CreateZoneClosureInfo();
    }
    /// <summary>
    /// Closes the client connection when the application receives its quit signal.
    /// </summary>
    public void OnApplicationQuit()
    {
        LogHandler.Log("Application received quit signal");
        if (client != null)
        {
            client.Disconnect();
        }
    }
   
   /// <summary>
   /// Every outgoing command goes through here; with no client yet, the command is dropped with a
   /// warning. useUdp defaults to the reliable path.
   /// </summary>
   public void TransmitOcc2Server(ObjectControlCommand occ, bool useUdp = false)
    {
        if(client == null)
        {
            LogHandler.LogWarning("TransmitOcc client null");
            return;
        }
        client.TransmitInput(occ, useUdp);
    }
    private void TransmitCmdToAllClients(ObjectControlCommand occ)
    {
        //for now this playyer is the server
        server.TransmitCmdToAllClients(occ);
    }
    /// <summary>
    /// Removes every tab, carriage return and line feed, then trims the ends; a tab followed by
    /// Ace, CR and LF becomes Ace.
    /// </summary>
    public static string CleanString(string s)
    {
        return Regex.Replace(s, @"\t|\n|\r", "").Trim();//no more tabs or newlines in name!
    }

    /// <summary>
    /// Draws random names until one matches no current player name. Names are compared after
    /// cutting off their parenthesised data suffix.
    /// </summary>
    public string GenerateName()
    {
        //we need to pass in the current list of names in use here.
        var currentNames = new List<string>(PlayerNames);

        //clean up the existing names to strip away the country code so they don;t affect the name match. Country code does get appended before this function return
        for (int i = 0; i < currentNames.Count; i++)
        {
            string playerName = currentNames[i];
            if (!string.IsNullOrEmpty(playerName))
            {
                // Cutting at '(' keeps any space before it, so Ace (x,y) becomes "Ace " with a
                // trailing space.
                var idx = playerName.IndexOf('(');
                if (idx != -1)
                {
                    currentNames[i] = playerName.Substring(0, idx);
                }
            }
        }
        string name = "";
        bool nameIsInUse = true;

        while (nameIsInUse)
        {
            name = RandomName();
            if (!currentNames.Contains(name))
            {
                nameIsInUse = false;
            }
        }
        return name;
    }

    /// <summary>
    /// Builds a name by appending one randomly chosen line from each text asset in NameLists, in
    /// list order. CleanString then strips tabs and line breaks, including the CR that CRLF text
    /// leaves after Split.
    /// </summary>
    private string RandomName()
    {
        string retStr = "";

        foreach (var nameList in NameLists)
        {
            var theNames = nameList.text.Split('\n');
            int idx = UnityEngine.Random.Range(0, theNames.Length - 1);
            retStr += theNames[idx];
        }
        return CleanString(retStr);
    }
    /// <summary>
    /// Parses a name set made of entries such as 3=Ace (fields) separated by ';'. Each valid entry
    /// writes that slot's lifetime stats, long name, short name and display template.
    /// </summary>
    public void HandleNameSet(string msgBody)
    {
        if (string.IsNullOrEmpty(msgBody))
        {
            LogHandler.LogWarning($"Ignoring empty HandleNAmeset ");
            return;
        }
        try
        {
            var BulkSetupInfo = msgBody.Trim().Split(';');
            foreach (var pInfo in BulkSetupInfo)
            {

                // Entries without exactly one '=' are skipped, so a name containing '=' is
                // dropped.
                var nameParts = pInfo.Split('=');
                if (nameParts != null && nameParts.Length == 2)
                {
                    var id = nameParts[0];
                    var info = nameParts[1];
                    (string name, ShipTemplate TheTemplate, int Kills, int Wins) = ParsePlayerName(info);
                    int shipId = 0;

                    // A non-numeric id leaves shipId at 0, so that entry lands in slot 0. An id
                    // past the arrays throws, and the catch below stops the remaining entries.
                    int.TryParse(id, out shipId);
                    LifetimeStats[shipId] = (Kills, Wins);
                    PlayerLongNames[shipId] = info;
                    PlayerNames[shipId] = name;
                    ShipDisplayInfos[shipId] = TheTemplate;
                }
            }
        }
        catch (Exception exp)
        {
            LogHandler.LogError($"Bad HandleNameSet: {msgBody} Error: {exp} ");
        }
    }
    public void SendNameset()
    {
        server.SendNameSet("NAMESET");
    }
    /// <summary>
    /// Accepted while the game has not started or is still in pregame; CreateShip sets both
    /// GameStarted and InPregame. It leaves pregame, arms the doom and zone-shrink deadlines,
    /// activates the pre-placed asteroids and makes the map edges solid.
    /// </summary>
    public void StartTheGame()
    {
        int ActualDebugShips = GameParameters.MaxShips;
        LogHandler.Log("StartTheGame");

        if (!GameStarted || InPregame)
        {
            LogHandler.Log($"Starting the game with {ActualDebugShips} ships");
            LogHandler.Log($"StartTheGame Universal Timestamp: {DateTime.Now.ToUniversalTime()}  Local: {DateTime.Now.ToLocalTime()}");
            
			CreateAiShips.instance.StartCreatingAiShips();
            server.SendBeginGame();//tell all clients to start
            InPregame = false;
            DoomMode = false;
            GameStarted = true;
            // Doom starts GameParameters.TimeToDoomMode seconds of unscaled time after this point.
            TimeToDoomMode = Time.unscaledTime + GameParameters.TimeToDoomMode;
            GameStartedTimeStamp = Time.fixedTime;
            GameStartedRealTimeStamp = Time.time;
            HaveUpdatedLeaderboardThisMatch = false;
            StatsHandler.instance.zoneTime = PlaceZones.instance.TotalZoneClosureTimes;
            TimeToStartZoneShrink = Time.fixedTime + GameParameters.TimeBetweenZoneClosureStarts;
            ActivateAsteroids();
            ToggleEdgeCollision(true); 

        }
        else
        {
            LogHandler.LogWarning($"Requesting game to start but it is already");
        }
    }
    /// <summary>
    /// Send a request to the server to increment a statistic by some amount
    /// </summary>
    /// <param name="statistic"></param>
    /// <param name="amount"></param>
    public void SendRequestStatIncrmentToServer(StatisticHandler.StatisticEnums statistic, int amount)
    {
        // Only positive amounts are sent. The message is T:, the enum value, a comma, and the
        // amount followed by a trailing space; stat 3 increased by 5 gives "T:3,5 ".
        LogHandler.Assert(true, "SendRequestStatIncrmentToServer() requested on server");
        if (amount > 0)
        {
            string msg = $"T:{(int)statistic},{amount} ";
            LogHandler.Log("LogStat to server msg: " + msg);
            TransmitString(msg);
        }

    }
    /// <summary>
    /// Tell everyone tho game is over
    /// </summary>
    /// <param name="SpaceObjectId"></param>
    /// <param name="winnerId"></param>
    /// <param name="useUDP"></param>
    public void SendEndGame(int SpaceObjectId, int winnerId, bool useUDP = false)
    {
        //note wd can;t pass in the name here because names should now be communicated only when they change to conserve bandwidth.
        LogHandler.Log($"SendEndGame id: {SpaceObjectId} winner: {winnerId} unreliable: {useUDP}");

        // With no winner, the match ends only for this player or spectator slot; once there is a
        // winner, the END message goes to every client. Both carry the start time, the current
        // time and the winner id, separated by ';'.
        LogHandler.Assert(false, "Only on server!");
        if (winnerId == -1 && Ship.IsShipPlayerOrSpectateOnly(SpaceObjectId))
        {
            string EndGameMessage = $"END:{GameStartedRealTimeStamp};{Time.time};{winnerId}";
            LogHandler.Log($"No winner yet, Game over for {SpaceObjectId}:{EndGameMessage}");
            server.TransmitMessageToOneClient(SpaceObjectId, EndGameMessage, useUDP);
        }
        else if (winnerId >= 0)
        {
            string EndGameMessage = $"END:{GameStartedRealTimeStamp};{Time.time};{winnerId}";
            LogHandler.Log($"Winner found but still Game over {SpaceObjectId} {EndGameMessage}");
            server.TransmitMessageToAllClients(EndGameMessage,
                                                useUDP, false);//no need to resend this we are just ending the game, we can't get more broadcast group messages as we're resetting to menu after this

        }
        // The leaderboard and statistics work below runs only when the id passed in is the winner
        // itself.
        if (winnerId == SpaceObjectId)
        {
            LogHandler.Log($"We have a winner {SpaceObjectId}");
            HaveUpdatedLeaderboardThisMatch = true;
            LogHandler.Log($"Now syncing leaderboard data");

            // Flushes unreported kills for every player slot with a stored id before the win is
            // counted.
            for (int i = 0; i < GameParameters.MaxShips; i++)
            {
                if (!string.IsNullOrEmpty(PlayerPlayfabIDs[i]) && Ship.IsShipPlayer(i))
                {
                    UpdatePlayersKillStat(i);
                }

            }
            if (!string.IsNullOrEmpty(PlayerPlayfabIDs[SpaceObjectId]) && Ship.IsShipPlayer(SpaceObjectId))
            {
                LogHandler.Log($"Updating won game statistic {LeaderboardHandler.WinStatisticName} for id: {SpaceObjectId} ");
                StatisticHandler.IncrementPlayerStat(SpaceObjectId, StatisticHandler.StatisticEnums.LifeTimeWins, 1);

            }
            else
            {
                LogHandler.Log($"Not updating win statistic for id: {SpaceObjectId} ");
            }

            if (!string.IsNullOrEmpty(PlayerPlayfabIDs[SpaceObjectId]) && Ship.IsShipPlayer(SpaceObjectId) && PersistentData.ValidClashCashCode)
            {
                LogHandler.Log($"Updating won Clash Cash game statistic {StatisticHandler.GetStatName(StatisticHandler.StatisticEnums.ClashForCashWins)} for id: {SpaceObjectId} ");
                StatisticHandler.IncrementPlayerStat(SpaceObjectId, StatisticHandler.StatisticEnums.ClashForCashWins, 1);
            }
            else
            {
                LogHandler.Log($"Not updating Clash Cash win statistic for id: {SpaceObjectId} ");
            }

            //always save the gameplay stats at the end of the match
            StatisticHandler.WriteAllPLayerStats();

            // Collects one entry per player slot with a stored id, flags the winner, and posts the
            // log as a match_finished event.
            MatchLog matchLog = new MatchLog();


            for (int i = 0; i < GameParameters.MaxShips; i++)
            {
                bool iAmWinner = i == SpaceObjectId;
                string playfabId = PlayerPlayfabIDs[i];
                if (!string.IsNullOrEmpty(playfabId) && Ship.IsShipPlayer(i))
                {
                    LogHandler.Log($"Adding player {i}, playfabId {playfabId}, with {PlayerStats.PlayerKillsById[i]} kills as {(iAmWinner ? "winner" : "loser") }");

                    matchLog.Players.Add(new PlayerMatchLog()
                    {
                        PlayerID = playfabId,
                        PlayerName = i < PlayerNames.Length ? PlayerNames[i] : "name missing",
                        Kills = PlayerStats.PlayerKillsById[i],
                        Winner = iAmWinner,
                        PlayFabBuildName = "FinalPilot.126.1g"
                    });
                }

            }
            matchLog.IsClashCashGame = PersistentData.ValidClashCashCode;

            LogHandler.Log("Setting match_finished statistic event");
            ControlCenter.instance.PostCustomTitleEvent("match_finished", matchLog);
        }
    }
    /// <summary>
    /// Reports only kills gained since the last report. With 7 kills and 4 already reported it
    /// sends 3 and records 7; calling again at 7 sends nothing.
    /// </summary>
    public void UpdatePlayersKillStat(int playerIdx, bool useUDP = false)
    {
        LogHandler.Assert(false, "Only on server!");
        if (playerIdx < 0 || string.IsNullOrEmpty(PlayerPlayfabIDs[playerIdx]))
        {
            LogHandler.Log($"ignorning UpdatePlayersKillStat, no playfab id for {playerIdx}");
            return;
        }
        var kills = PlayerStats.PlayerKillsById[playerIdx];
        var newKilLIncrement = kills - PlayerLastKillStatReported[playerIdx];
        LogHandler.LogWarning($"UpdatePlayersKillStat player: {playerIdx} kills: {kills} newKilLIncrement: {newKilLIncrement} unreliable: {useUDP}");
        LogHandler.Assert(newKilLIncrement >= 0, $"newKilLIncrement {newKilLIncrement} is invalid for playerIdx {playerIdx}");
        if (newKilLIncrement > 0)
        {
            if (newKilLIncrement < 1)
            {
                LogHandler.LogWarning($"Skipping player kill report, hasn't changed from {kills} newKilLIncrement {newKilLIncrement}");
                return;
            }
            if (!string.IsNullOrEmpty(PlayerPlayfabIDs[playerIdx]) && Ship.IsShipPlayer(playerIdx))
            {
                StatisticHandler.IncrementPlayerStat(playerIdx, StatisticHandler.StatisticEnums.LifetTimeKills, newKilLIncrement);
            }
            // The new total is recorded even when the slot is not a player ship, so the same kills
            // are not counted again later.
            PlayerLastKillStatReported[playerIdx] = kills;
        }


    }
    /// <summary>
    /// Mangle player name with other data so we can parse it quickly.
    /// All other data must be embedded in actual name for the server to have it when it shares the namelist with others. 
    /// </summary>
    /// <param name="actualName"></param>
    /// <param name="allData"></param>
    /// <returns></returns>
    public static string AssembleDataPlayerName(string actualName, params string[] allData)
    {
        // With no extra data the name is returned alone. Otherwise the fields follow in
        // parentheses, comma separated: ("Ace", "a", "b") gives "Ace (a,b)". ParsePlayerName
        // reverses this.
        if (allData.Length == 0) return actualName;
        var assembledName = actualName + " (";
        for (int i = 0; i < allData.Length; i++)
        {
            if (i >= allData.Length - 1) assembledName += allData[i] + ")";
            else assembledName += allData[i] + ",";
        }
        return assembledName;
    }
    /// <summary>
    /// Takes play name data in format "Player Name (ship_moykey,ship_ion_mist,skin_blubot,ship_ion_red,ship_ex_bulnik,ship_booster_revolt,2,100,ME,boost)"
    /// And generates tuple with (Player Name, ShipTemplate object, kills, wins)
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static (string, ShipTemplate, int, int) ParsePlayerName(string name)
    {
        // Splits at the first '(' and drops the last character as the closing parenthesis. Fields
        // 0 to 6 fill the template; kills and wins come from fields 7 and 8 only when at least 9
        // fields exist, else they stay -1. Fewer than 7 fields, or no '(', throws and falls to the
        // catch.
        try
        {
            name = GameController.CleanString(name);
            // The name keeps the space before '(', so "Ace (...)" yields "Ace ".
            string fullName = name.Substring(0, name.IndexOf("("));

            string bodyPart = name.Substring((name.IndexOf("(") + 1));
            string[] typePartsSplit = bodyPart.Remove(bodyPart.Length - 1).Split(',');


            var shipTemplate = new ShipTemplate();
            shipTemplate.ShipTypeKey = typePartsSplit[0];
            shipTemplate.ShipSkinKey = typePartsSplit[1];
            shipTemplate.ShipThrusterKey = typePartsSplit[2];
            shipTemplate.ShipIonTrailKey = typePartsSplit[3];
            shipTemplate.ShipExplosionKey = typePartsSplit[4];
            shipTemplate.ShipBulletKey = typePartsSplit[5];
            shipTemplate.ShipBoosterKey = typePartsSplit[6];

            int lifeTimeKills = -1;
            int lifeTimeWins = -1;
            if (typePartsSplit.Length >= 9)
            {
                // A non-numeric field makes TryParse write 0, not -1.
                int.TryParse(typePartsSplit[7], out lifeTimeKills);
                int.TryParse(typePartsSplit[8], out lifeTimeWins);
            }
            return (fullName, shipTemplate, lifeTimeKills, lifeTimeWins);
        }
        catch (Exception e)
        {
            LogHandler.LogError($"Bad nameset: {name} Error: {e}");
            return (null, new ShipTemplate(), -1, -1);
        }
    }
    /// <summary>
    /// Offsets each axis on its own by a random distance in [sShipMinSpawnDistance,
    /// sShipMaxSpawnDistance] with a random sign, so the spot falls in a square ring around the
    /// object. From position (100, 50), a roll of 30 upward on x and 25 downward on y gives (130,
    /// 25).
    /// </summary>
    private (float, float) GetSpawnPositionByObject(Vector2 position)
    {
        float spawnY;
        var random = (UnityEngine.Random.value > 0.5) ? 1 : -1;
        float spawnX = position.x + UnityEngine.Random.Range(GameParameters.sShipMinSpawnDistance, GameParameters.sShipMaxSpawnDistance) * random;
        random = (UnityEngine.Random.value > 0.5) ? 1 : -1;
        spawnY = position.y + UnityEngine.Random.Range(GameParameters.sShipMinSpawnDistance, GameParameters.sShipMaxSpawnDistance) * random;

        return (spawnX, spawnY);
    }
    /// <summary>
    /// For each option, counts AI-controlled ships on the Players layer within
    /// AITargetDetectionRadius and keeps the first option with the fewest; a count of zero stops
    /// the search. Empty options return (null, int.MaxValue).
    /// </summary>
    private (SpaceObject, int) GetSpaceObjectWithLeastAIs(IEnumerable<SpaceObject> options)
    {
        int minAiNearby = int.MaxValue;
        SpaceObject bestObject = null;
        foreach (var s in options)
        {
            float aiNearby = 0;

            var collidersObjects = Physics2D.OverlapCircleAll(s.transform.position, GameParameters.AITargetDetectionRadius);
            
            foreach (Collider2D collider in collidersObjects)
            {
                var so = collider.gameObject.GetComponent<Ship>();
                
                // calculate the number of the ai nearby in different types
                if (collider.gameObject.layer == (int)GameController.Layers.Players && so != null && so.ShipIsAIControlled)
                {
                    aiNearby++;
                }
            }
            if (aiNearby < minAiNearby)
            {
                minAiNearby = (int)aiNearby;
                bestObject = s;
            }
            if (minAiNearby == 0) break;
        }

        return (bestObject, minAiNearby);
    }
    /// <summary>
    /// The options are the non-null, non-AI ships in the ship range; each of those slots must carry
    /// a Ship component.
    /// </summary>
    private (SpaceObject, int) GetPlayerShipWithLeastAIs()
    {
        var spacebjects = Enumerable.Range(0, GameParameters.MaxShips).Select(n => AllSpaceGameObjects[n]).Where(n => n != null && !n.gameObject.GetComponent<Ship>().ShipIsAIControlled);

        return GetSpaceObjectWithLeastAIs(spacebjects);
    }
    private (SpaceObject, int) GetFreighterWithLeastAIs()
    {
        return GetSpaceObjectWithLeastAIs(Freighter.GetAllFreighters());
    }

    /// <summary>
    /// Picks a spawn for a slot in up to three steps. An AI ship goes beside the human ship with
    /// the fewest AI nearby while that count is below sAISpawnByPlayerCount. Failing that, when the
    /// spawn-by-freighter setting for its kind is on, it goes beside the least crowded freighter.
    /// Otherwise it keeps its precomputed start location.
    /// </summary>
    public ObjectControlCommand PlaceNewShip(int SpaceObjectId)
    {
        float X = AllShipsStartLocations[SpaceObjectId].x;
        float Y = AllShipsStartLocations[SpaceObjectId].y;
        bool hasPlacedShip = false;

        // Place AI ship near some player ship
        if (Ship.IsShipAI(SpaceObjectId) &&
            GameParameters.sAISpawnByPlayerCount > 0)
        {
            
            var (leastCrowdedShip, aiCount) = GetPlayerShipWithLeastAIs();
            // With a limit of 3 and 2 AI near the least crowded human ship, the AI spawns there;
            // with 3 it falls through to the freighter rule.
            if ( aiCount < GameParameters.sAISpawnByPlayerCount && leastCrowdedShip != null)
            {
                ( X ,  Y ) = GetSpawnPositionByObject(leastCrowdedShip.GetPosition());
                hasPlacedShip = true;
            }
        }

        // If we have not placed the ship, place it near one of freighter by freighter spawn settings
        if ( !hasPlacedShip &&
            ((Ship.IsShipPlayer(SpaceObjectId) && GameParameters.sShipInitialSpawnByFreighter)|| 
             (Ship.IsShipAI(SpaceObjectId) && GameParameters.sAIInitialSpawnByFreighter)))
        {
            // Only the freighter itself is used; its AI count does not gate placement here.
            var freighter = GetFreighterWithLeastAIs().Item1;
            if (freighter != null)
            {
                ( X ,  Y ) = GetSpawnPositionByObject(freighter.GetPosition());
                LogHandler.Log($"Putting ship {SpaceObjectId} by freighter {freighter.SpaceObjectId} at {X} {Y}");
            }
            else
            {
                if (SpaceObjectId != GameParameters.ShipsAiStartIndex) // first AI spawn happens before freighters...
				{
					LogHandler.LogError($"GetFreighterWithLeastAIs returned no freighters, PlaceNewShip({SpaceObjectId})  using {X},{Y} instead. Can happen for first AI ship to support spectators.");
                }
			}
        }
        // The create command carries the map details and seed, which the CreateShip handling in
        // HandleOcc uses to rebuild the same midground.
        return new ObjectControlCommand(SpaceObjectId,
													X,
													Y,
                                                    MidgroundSpawner.instance.MapDetails, 
                                                    RandomGeneratorSeed);

    }
    public void ResetMyShip(int SpaceObjectId)//can't just call this 'Respawn' or it gets hammered by the autosync for all ships
    {
        // Clears movement and trail before teleporting the ship to myStartingSpot, the point taken
        // from the CreateShip command.
        GameObject playerShip = GetShipGameObjectByID(SpaceObjectId);
        playerShip.GetComponent<Ship>().ResetShipMovementAndTrail();
        playerShip.transform.position = myStartingSpot;
        LogHandler.Log($"Moving ship to {myStartingSpot}");
        playerShip.transform.rotation = new Quaternion(0f, 0, 0f, 0);
    }
 
    /// <summary>
    /// Logs the number of active asteroids only when it beats the highest count seen so far. With a
    /// stored maximum of 5, a count of 7 logs and stores 7, and a later 6 stays silent; the static
    /// maximum persists across matches.
    /// </summary>
    private void DebugInfoAsteroids()
    {
        int liveAsteroids = 0;
        int totalAsteroids = 0;
        
        for (int i = 0; i < GameParameters.MaxAsteroids; i++)
        {
            int realIndex = i + GameParameters.AsteroidStartIndex;
           var so = AllSpaceGameObjects[realIndex];
            if (so != null)
            {
                if (so.HasBeenActive)
                {
                    totalAsteroids++;
                }
                if (so != null && so.gameObject.activeSelf)
                {
                    liveAsteroids++;
                }
            }


        }
        if(MaxActiveAsteroids < liveAsteroids)
        {
            LogHandler.Log($"Currently {liveAsteroids} active asteroids of {totalAsteroids} ever activated");
            MaxActiveAsteroids = liveAsteroids;
        }
    }
    /// <summary>
    /// Set PlayersAlive bool array for who is still in the game
    /// Sets victory condition if only one person left
    /// </summary>
    public void UpdatePlayersAlive()
    {
        // Counts live ship slots into ShipsAlive and sets gameOver once at most one remains. This
        // happens only after the game has started, pregame is over and CanDeclareVictory is set;
        // gameOver is never cleared here.
        int shipsAlive = 0;
        int shipAliveId = -1;
        LogHandler.Assert(AllSpaceGameObjects.Length>=GameParameters.MaxShips, $"Bad AllSpaceGameObjects.Length {AllSpaceGameObjects.Length}");
        for (int i = 0; i < GameParameters.MaxShips; i++)
        {
            var so = AllSpaceGameObjects[i];
            if (Ship.IsShipAlive(i))
            {
                shipAliveId = so.SpaceObjectId;
                shipsAlive++;
            }
        }
        ShipsAlive = shipsAlive;
        if (ShipsAlive <= 1 && GameStarted && !InPregame && !gameOver && CanDeclareVictory)
        {
            LogHandler.LogWarning("End Game and Game Over!");
            gameOver = true;
        }

    }
    /// <summary>
    /// Client-side win sequence: records the winner, adds a 'You won!' kill-feed entry, swaps the
    /// HUD for the stats panel, removes asteroids, the match info and the radar, disables input and
    /// plays the victory sound.
    /// </summary>
    public void VictoryWeWon(int winnerId)
    {
        LogHandler.Assert(true, "Not for server");
        WinnerId = winnerId;
        LogHandler.Assert(winnerId != -1, " Must have a winner id!");
        string winnerName = "";
        // An out-of-range id leaves the name empty, which is then logged.
        if (winnerId >= 0 && winnerId < PlayerNames.Length)
        {
            winnerName = PlayerNames[winnerId];
        }
        if (string.IsNullOrEmpty(winnerName))
        {
            LogHandler.LogWarning($"No winner name found for winner Id {winnerId}");
        }

        // The winner's display template is copied, so later changes to that ship leave the stored
        // entry alone; the cast expects a Ship in the winner's slot.
        KillHistory.Add(new KillInfo()
        {
            KillerDeathMessage = "You won!",
            VictimDisplayInfo = new ShipTemplate(((Ship)AllSpaceGameObjects[winnerId]).myDisplayInfo),//copy
            VictimId = winnerId,
            VictimKills = PlayerStats.PlayerKillsById[winnerId]
        });



        // Let's activate stats panel now
        UIHandler.instance.ActivateStatsPanel(true);

        //Let's deactivate game UI now
        if (HealthBarImage != null) HealthBarImage.gameObject.transform.parent.gameObject.SetActive(false);
        if (ShieldBarImage != null) ShieldBarImage.gameObject.transform.parent.gameObject.SetActive(false);
        if (BoostBarImage != null) BoostBarImage.gameObject.transform.parent.gameObject.SetActive(false);
        if (EnergyBar != null) EnergyBar.SetActive(false);
        if (WarningTextObject != null) WarningTextObject.gameObject.SetActive(false);



        // Delete kill feed
        GameObject.Find("KillfeedSimple").SetActive(false);

        Asteroid.DestroyAllAsteroids();

        // Completely stop showing UI to win player
        GameObject matchInfo = GameObject.Find("MatchInfo");        
        if(matchInfo!=null) matchInfo.SetActive(false);

        GameObject radar = GameObject.Find("radar");
        if (radar != null) radar.SetActive(false);

        UIHandler.uIHandler.IWon = true;
        // Disable player input
        InputHandler.instance.EnableInput(false);
        
        LogHandler.LogWarning("Victory!");

        // The sound and the Victory flag go to the ship in PlayerShipID.
        Ship so = (Ship)AllSpaceGameObjects[PlayerShipID];
        if (so != null)
        {
            so.PlayVictorySound();
            so.Victory = true;
        }
    }
    public void ResetShipsCreatedOnce()
    {
        for (int i = 0; i < ShipsCreatedOnce.Length; i++)
        {
            ShipsCreatedOnce[i] = false;
        }
    }
    /// <summary>
    /// Instantiates the ship prefab at the command's position, registers it under its slot id and
    /// tags it with that id; exceptions are logged, not rethrown.
    /// </summary>
    private void CreateShip(ObjectControlCommand occ)
    {
        try
        {
			// Creating the local ship is what sets myPlayerAlive, which SendSyncPositionToServer
			// requires before it sends.
			if(occ.SpaceObjectId == PlayerShipID && !myPlayerAlive)
			{
				LogHandler.LogWarning($"Playership ALIVE {occ.SpaceObjectId}");
				myPlayerAlive = true;
            }
            

          
            // Outside pregame each slot is created at most once, so a late sync naming a ship that
            // was just destroyed cannot bring it back.
            if (!InPregame && ShipsCreatedOnce[occ.SpaceObjectId])
            {
                LogHandler.Log($"Ignoring create ship for {occ.SpaceObjectId} must have gotten a destroy then a sync");
                return;
            }

            GameObject _shipinstance = Instantiate(ShipObjectPrefab, new Vector2(occ.X, occ.Y), Quaternion.identity);
            if(_shipinstance == null)
            {
                Debug.LogError(Time.fixedTime + " Create ship failed " + occ.SpaceObjectId);
                return;
            }
            AllSpaceGameObjects[occ.SpaceObjectId] = _shipinstance.GetComponent<SpaceObject>();
            AllSpaceGameObjects[occ.SpaceObjectId].SpaceObjectId = occ.SpaceObjectId;
      
            ShipsCreatedOnce[occ.SpaceObjectId] = true;//now we can ignnore any garbage messages from server about destroying the ship due to outracing the exit message etc
            LogHandler.Log($"Created ship {occ.SpaceObjectId}");
        }
        catch (Exception e)
        {
            LogHandler.LogError($"createShip Exception {e}");

        }
    }

    public void RespawnAsteroids()
    {
    }
    /// <summary>
    /// Wakes the first AsteroidsInitialNumberOf asteroid slots and applies the health, position,
    /// spin and velocity stored in AllAsteroidsSpawnInfo, so PlaceAsteroids must have filled both
    /// beforehand.
    /// </summary>
    public void ActivateAsteroids()
    {
        LogHandler.Log($"ActivateAsteroids {GameParameters.SubsystemAsteroids}");
        if (!GameParameters.SubsystemAsteroids)
        {
            return;
        }

        for (int i = 0; i < GameParameters.AsteroidsInitialNumberOf; i++)
        {
            int realIndex = i + GameParameters.AsteroidStartIndex;

            if (AllSpaceGameObjects[realIndex] == null)
            {
                LogHandler.LogError($"AllSpaceGameObjects[SpaceObjectId] != null id {realIndex}");
            }

            var so = AllSpaceGameObjects[realIndex];
            var so_statusClass = AllAsteroidsSpawnInfo[i];
            so.ActivateSpaceObject(true);

            so.SetHealth(so_statusClass.Health);
            so.SetPosition(so_statusClass.Position);
            so.SetSpin(so_statusClass.Spin);
            so.SetVelocity(so_statusClass.Velocity);
        }
    }
    /// <summary>
    /// On: colliders enabled and objects on the Default layer. Off: colliders disabled and objects
    /// moved to IgnorePlayers.
    /// </summary>
    public void ToggleEdgeCollision(bool on)
    {
        foreach(var go in EdgeObjects)
        {
            go.GetComponent<BoxCollider2D>().enabled = on;
            if(!on)
            {
                go.layer = LayerMask.NameToLayer("IgnorePlayers");
            }
            else
            {
                go.layer = LayerMask.NameToLayer("Default");

            }
        }
    }
    /// <summary>
    /// Rebuilds the asteroid range: it empties every slot and places AsteroidsInitialNumberOf XL
    /// asteroids at random points. The rest, up to MaxAsteroids, are filled as inactive pooled
    /// asteroids marked as never active.
    /// </summary>
    private void PlaceAsteroids()
    {
        LogHandler.Log($"PlaceAsteroids {GameParameters.SubsystemAsteroids}");
        //Tired of keeping track of who uses what random number generator, if we want different data for each client
        //We either need to seed each client with that client's ID, or seed all of them with one common ID
        //if no seed being used we want that to be different for each client, if we do want one common seed we need
        //to use the unity option to get determinism across platforms
        if (!GameParameters.SubsystemAsteroids)
        {
            LogHandler.LogWarning("Asteroid subsystem shut off");
            return;
        }
		AllAsteroidsSpawnInfo = new SpaceObjedctStatusClass[GameParameters.AsteroidsInitialNumberOf];

        for (int i = 0; i < GameParameters.MaxAsteroids; i++)
        {
            AllSpaceGameObjects[i + GameParameters.AsteroidStartIndex] = null;
        }
        
        for (int i = 0; i < GameParameters.AsteroidsInitialNumberOf; i++)
        {
            // Points fall inside a circle of radius MapSizeX - 30 around the origin; a MapSizeX of
            // 500 gives 470.
            var randRange = UnityEngine.Random.insideUnitCircle * (GameParameters.MapSizeX-30);

            int realIndex = i + GameParameters.AsteroidStartIndex;
			Asteroid.PlaceAnAsteroid(SpaceObject.AsteroidType.AsteroidXL, randRange, realIndex, true, true);
				
		}
        for (int i = GameParameters.AsteroidsInitialNumberOf; i < GameParameters.MaxAsteroids; i++)
        {
            int realIndex = i + GameParameters.AsteroidStartIndex;
            Asteroid.PlaceAnAsteroid(new SpaceObjedctStatusClass(realIndex), false, false);//Create all the ones we might need
            // Pooled slots stay inactive with HasBeenActive false, so DebugInfoAsteroids does not
            // count them as used.
            AllSpaceGameObjects[realIndex].ActivateSpaceObject(false);
			AllSpaceGameObjects[realIndex].HasBeenActive = false;
        }
    }    
    /// <summary>
    /// Walks a grid in spacing-sized steps from just outside the bottom-left corner. Each pass
    /// places one star or, once x would pass MapSizeX, wraps to the next row, and the pass count is
    /// capped at (MapSizeX + MapSizeY) * 2. MapSizeX 100 with spacing 50 gives a row at x = -100,
    /// -50, 0, 50, 100. Scales come from UnityEngine.Random and so consume the seeded sequence.
    /// </summary>
    private void PlaceStars(int spacing)
    {
        float XStart = (GameParameters.MapSizeX + spacing) * -1;
        float YStart = (GameParameters.MapSizeY + spacing) * -1;
        for (int i = 0; i < (GameParameters.MapSizeX + GameParameters.MapSizeY) * 2; i++)
        {
            float newX = (XStart + spacing);
			float newY = (YStart + spacing);
			if (newY > GameParameters.MapSizeY)
            {
                break;
            }
            if (newX > GameParameters.MapSizeX)
            {
                YStart += spacing;
                XStart = (GameParameters.MapSizeX + spacing) * -1;
            }
			else
			{
				var star = Instantiate(StarPrefab, new Vector2(newX, newY), Quaternion.identity);
				float scale = UnityEngine.Random.Range(GameParameters.ParallaxStarScaleMin, GameParameters.ParallaxStarScaleMax);
				star.transform.localScale = new Vector3(scale, scale, 1.0f);
				XStart = newX;
			}
        }

        print(Time.fixedTime + " PlaceStars Created");
    }
    /// <summary>
    /// Puts MaxShips points evenly on a circle of ShipSpawnRadius around the origin, i steps of
    /// 2π/MaxShips apart; with 4 ships they sit at 0, 90, 180 and 270 degrees.
    /// </summary>
    private void PlaceShipSpawns()
    {
        ShipSpawnPositions.Clear();
        //Spawn closer to the center
        for (int i = 0; i < GameParameters.MaxShips; i++)
        {
            double AnglePerSpace = i * Mathf.PI * 2 / GameParameters.MaxShips;
            Vector2 pos = new Vector2(0, 0) + new Vector2(Mathf.Cos((float)AnglePerSpace), Mathf.Sin((float)AnglePerSpace)) * GameParameters.ShipSpawnRadius;
            ShipSpawnPositions.Add(new Vector2(pos.x, pos.y));
        }
    }
    /// <summary>
    /// Moves only the local ship, because the loop acts just on PlayerShipID, to the safe zone
    /// centre. An inactive ship is switched on for the move and then set back to its previous
    /// state.
    /// </summary>
    public void CenterAllShips()
    {
        var zone = PlaceZones.instance.safeZone;
        float LocationX = zone.transform.position.x;
        float LocationY = zone.transform.position.y;
        LogHandler.LogWarning($"Centering all ships");
        for (int i = 0; i < AllSpaceGameObjects.Length; i++)
        {
            if (i == PlayerShipID)
            {
                var so = AllSpaceGameObjects[i];
                if (so != null && so.myType == SpaceObject.SpaceObjectType.Ship)
                {
                    bool wasActive = so.gameObject.activeSelf;
                    if (!wasActive)
                    {
                        so.gameObject.SetActive(true);
                    }
                    so.SetPosition(new Vector2(LocationX, LocationY));
                    LocationX += UnityEngine.Random.Range(-40, 40);
                    LocationY += UnityEngine.Random.Range(-40, 40);
                    so.gameObject.SetActive(wasActive);
                }
            }
        }
    }
	
	public void ClearTheClientSeqNo(int playerId)
	{
		ClientsLastSequenceNumber[playerId] = 0;
	}
	private void ClearAllClientsSyncSeqNos()
	{
		//for the server, can reset networking library on the client
	}
	/// <summary>
    /// This excutes only on the client. HandleOCC on the server gets called by the network library run in the sndrcv functions
    /// </summary>
    /// <param name="occ"></param>
    public void HandleOcc(ObjectControlCommand occ, bool? fromWebRTC = null)
    {

		// Dispatches one server command. CreateShip and StartPlayfieldClosure are handled first
		// and return. SyncClients snapshots apply only once the game has started and when newer
		// than the last accepted one. Any other command must carry an id inside
		// AllSpaceGameObjects and goes to the switch.
		SpaceObject so = null;
		
        if(occ == null)
        {
            LogHandler.LogError("Null occ");
            return;
        }
		if (occ.Command == eCommand.CreateShip)//creating of the player ship do this even if the gae is not running, like on the way to the lobby
        {
            // Seeding before the map, zones and stars are built makes every client with the same
            // seed draw the same random sequence for them.
            RandomGeneratorSeed = occ.RandomSeed;
            LogHandler.LogWarning($" ObjectControlCommand.eCommand.CreateShip for Player Setting random seed to {occ.RandomSeed}");
            UnityEngine.Random.InitState(occ.RandomSeed);
            MidgroundSpawner.instance.MapDetails = occ.MidgroundMap;
            MidgroundSpawner.instance.SpawnObjects();
            PlaceZones.instance.CreateZoneClosureInfo();//since we soon gonna create a well a all to be closed on a non-exising world!
            if (GameParameters.SubsystemStars && GameParameters.ParallaxStarVersion == 0)
            {
                PlaceStars(GameParameters.ParallaxStarSpacingForVersion0);
            }
            myStartingSpot = new Vector2(occ.X, occ.Y);
            LogHandler.Log($"Starting spot is:{myStartingSpot}");
            
            InPregame = true;
            GameStarted = true;
            DoomMode = false;
            instance.ResetPlayerStats();
            //turn on input upon connect. Can maek this a game "pref", but seems reasonable 
            InputHandler.instance.EnableInput(true);

            ///Create mesh ship info from POCO info 
            CreateShip(occ);
            ChangeCamera(PlayerShipID);
            TimeForNextClientKeepAlive = 0; //kick if off immediately
            // HUD wiring looks up PlayerShipID rather than the command's id, so it expects
            // SetPlayerShipNumber to have set the local id first.
            Ship playerShip = (Ship)(AllSpaceGameObjects[PlayerShipID]);
            if (playerShip != null)
            {
                playerShip.healthBar = HealthBarImage;
                playerShip.shieldBar = ShieldBarImage;
                playerShip.boostBar = BoostBarImage;
                playerShip.EnergyBar = EnergyBar;
                playerShip.warningTextObj = WarningTextObject;
            }
            else
            {
                LogHandler.LogError("Could not find the player ship!");
            }
            ChangeCamera(PlayerShipID);

            return;
        }
		if(occ.Command == eCommand.StartPlayfieldClosure)
		{
			LogHandler.Log($"startPlayfieldClosure");
            PlaceZones.instance.StartPlayfieldClosure();
            return;
        }
		//BEGIN GAME should have set this up for us anyway
        if (!GameStarted && occ.Command == eCommand.SyncClients)
        {
            LogHandler.LogWarning("Game not started ignoring sync messge");
            return;
        }
        if (occ.Command == eCommand.SyncClients)
		{

            // The sequence is checked twice. This first check only logs, so the doom information
            // below is applied even from a stale snapshot; the second check discards everything
            // after it.
            if (occ.SequenceNumber <= LastSyncSequenceNumberFromServer)
            {
                LogHandler.LogWarning($"** Same Seq number from server {occ.SequenceNumber}");
            }


            ///Some One off cmds for client that come in the sync messages
            if (GameStarted && !InPregame)
            {
                bool prevDoomMode = DoomMode;//extrapolate the doomMode on the server
                // DoomModeInfo is the number of seconds until doom and is negative once doom runs.
                // A value of 30 leaves DoomMode false with the deadline 30 s from now; -5 sets
                // DoomMode true.
                DoomMode = occ.DoomModeInfo < 0;
                TimeToDoomMode = occ.DoomModeInfo + Time.unscaledTime;
               
                // The title event and the saved player status change only on the transition into
                // doom.
                if (prevDoomMode != DoomMode)
                {
                    LogHandler.LogWarning($"DoomModeInfo mode changed DoomMode {DoomMode} from {occ.DoomModeInfo} TimeToDoomMode {TimeToDoomMode}");
                    if (DoomMode)
                    {
                        ControlCenter.instance.PostCustomTitleEvent("doom_start_desktop", "PlayerId", ControlCenter.CurrentPlayerPlayfabId());

						if (PersistentData.ThePlayerStatus != PersistentData.PlayerStatus.DoomMode)
						{
							PersistentData.ThePlayerStatus = PersistentData.PlayerStatus.DoomMode;
							LogHandler.LogWarning($"PersistentData.ThePlayerStatus  {PersistentData.ThePlayerStatus}");
							ControlCenter.instance.SaveCustomizationForClient();
						}
					}
                }
            }

            if (occ.SequenceNumber <= LastSyncSequenceNumberFromServer)
            {
                LogHandler.LogWarning($"* Ignoring stale Position Update {occ.SequenceNumber} last: {LastSyncSequenceNumberFromServer}");
                //if we deal with sequence number we need to deal with player added/removed. If we get a new sequence than all bets are off
                //get more positional updates and adjust but its' not an update any more
                return;
            }

		
			LastSyncSequenceNumberFromServer = occ.SequenceNumber;
			// Zone state is applied only when the snapshot carries it.
			if (occ.RedZoneInfo != null)
			{
				PlaceZones.instance.UpdateZones(occ.RedZoneInfo);
			}
			//this update has ship changes in it check if we need to update those too


			if (occ.ActiveShips == null)
			{
				// A missing ActiveShips array leaves the previous one in place.
				LogHandler.Assert(occ.ActiveShips != null, $"Received null active ships {occ}");
			}
			else
			{
                // An array of the wrong length is replaced by a fresh one with MaxShips entries
                // instead of the server's data.
                if(occ.ActiveShips.Length != GameParameters.MaxShips)
                {
					LogHandler.LogError($"Bad activeships from server {occ.ActiveShips.Length} should be {GameParameters.MaxShips}");
					ActiveShips = new int[GameParameters.MaxShips];
				}
                else
                {
					ActiveShips = occ.ActiveShips;
				}
				
				for (int i = 0; ActiveShips != null && i < ActiveShips.Length; i++)
				{
					// Any entry other than PlayerNotSeenYetFromServer names the killer of a ship
					// the server counts as dead. If that ship is still alive here, the missed
					// destroy is replayed locally; spectator-only ships are left alone.
					if (ActiveShips[i] != PlayerNotSeenYetFromServer)
					{
						if (Ship.IsShipAlive(i))
						{

                            if(Ship.IsShipSpectatorOnly(i))
                            {
								LogHandler.LogWarning($"{Time.time} Not Destroying a Spectator ship we missed its destroy command {i} died from {ActiveShips[i]}");
							}
                            else
                            {
								int killerId = ActiveShips[i];
								ObjectControlCommand.eCommand cmd = ObjectControlCommand.eCommand.Destroy;
								// A killer id inside the asteroid range becomes a collision
								// destroy credited to ShotByAsteroid.
								if (killerId >= (AsteroidStartIndex) && killerId < AsteroidStartIndex + MaxAsteroids)
								{
									cmd = ObjectControlCommand.eCommand.DestroyCollision;//so we do the event that will handle removing the asteroid as it is our "fake"
									LogHandler.LogWarning($"{Time.time} Destroying a ship we missed its destroy command {i} died from collision with asteroid {killerId} cmd: {cmd}");
									killerId = ShotByAsteroid;
								}
                                LogHandler.LogWarning(
										$"{Time.time} Destroying a ship we missed its destroy command {i} died from {killerId} cmd: {cmd}");
								ObjectControlCommand occDestroy = new ObjectControlCommand(i, cmd, killerId);
								try
								{

									AllSpaceGameObjects[i].ProcessControlCommand(occDestroy);

								}
								catch (Exception exp)
								{
									LogHandler.LogError($"Exception {exp} while Destroying a ship we missed its destroy command {i} died from {killerId} Stack: {exp.StackTrace}");
								}
							}

						}
					}
				}
			}
		
		
            Buff.UpdateBuffsInSpace(occ.BuffsStatusInSpace);
            
			// Crystals absent from the snapshot are destroyed locally, and present ones go to
			// CreateCrystal; reaching MaxCrystals is logged as an error.
			int currentCrystalCount = 0;
			if (occ.AllCrystalStatus != null)
			{
				for (int i = 0; i < GameParameters.MaxCrystals; i++)
				{
					int realIndex = i + GameParameters.HealthCrystalStartIndex;

					if (!occ.AllCrystalStatus.ContainsKey(realIndex))
					{
						if (AllSpaceGameObjects[realIndex] != null)
						{
							((HealthCrystal)AllSpaceGameObjects[realIndex]).DestroyCrystal();
						}
					}
					else
					{
						currentCrystalCount = currentCrystalCount + 1;
						HealthCrystal.CreateCrystal(occ.AllCrystalStatus[realIndex], realIndex);
					}
				}
				if (currentCrystalCount == GameParameters.MaxCrystals)
				{
					LogHandler.LogError($"We are at MAX crystals! {currentCrystalCount}");
				}
			}
			if (occ.PlayerStats != null)
			{
				// PlayerStats is replaced whole by the server's copy before the top-three display
				// refreshes.
				PlayerStats = occ.PlayerStats;
				TopThreeUIManager.instance.UpdateTopLeaders();
			}
			// ShipsAlive comes straight from the server here, not from UpdatePlayersAlive.
			ShipsAlive = occ.ShipsAlive;
			// RespawnTimers maps slot ids to seconds; only the local slot's entry is read.
			if (occ.RespawnTimers != null && occ.RespawnTimers.TryGetValue(PlayerShipID, out int respawnSeconds))
			{
				CountDownToShipRespawn = respawnSeconds;
			}
			// Only the entry for the local slot is kept, and only when the array reaches that
			// slot.
			if (occ.Bounties != null && PlayerShipID >= 0 && PlayerShipID < occ.Bounties.Length)
			{
				BountySpaceObjectId = occ.Bounties[PlayerShipID];
			}
			// Per asteroid slot: a slot missing from the changes still gets the snapshot. A
			// changed slot updates in place when active or reported destroyed. Otherwise the
			// asteroid is placed anew, unless this client already destroyed it.
			if (occ.AsteroidsChanges != null)
			{
				for (int i = 0; i < GameParameters.MaxAsteroids; i++)
				{
					int realIndex = GameParameters.AsteroidStartIndex + i;
					
					if (!occ.AsteroidsChanges.ContainsKey(realIndex))
					{
						so = AllSpaceGameObjects[realIndex];
						if (so != null)
						{
							so.ProcessControlCommand(occ);
						}
						continue;
					}

					var ac = occ.AsteroidsChanges[realIndex];
					so = AllSpaceGameObjects[realIndex];
					if (so != null)
					{
						if (so.gameObject.activeSelf ||
							ac.State == SpaceObjedctStatusClass.AsteroidState.Destroyed)
							
						{
                            // A type mismatch re-places the asteroid from the server's data before
                            // the snapshot is applied.
                            if (so != null && so.asteroidType != ac.asteroidType)
                            {
                                LogHandler.LogWarning($"Asteroid type for {realIndex} is {ac.asteroidType} in sync but we have {so.asteroidType}. Creating correct one. ac.State {ac.State} ");
                                Asteroid.PlaceAnAsteroid(ac);
                            }                            
                            // With client-authoritative asteroids, any server update for an
                            // asteroid this client destroyed clears DestroyedByClient.
                            if(!GameParameters.bServerAuthorityAsteroids && so.DestroyedByClient )
                            {
                                if(ac.State == SpaceObjedctStatusClass.AsteroidState.Destroyed)
                                {
									LogHandler.Log($"Resetting DestroyedByClient for asteroid {so.SpaceObjectId}");
								}
								else
                                {
									LogHandler.LogError($"server is moving an asteroid with DestroyedByClient flag set but we ahould have already destroyed it ");
								}
									
								so.DestroyedByClient = false;	
							}

							//apply updated state to the existing also
							so.ProcessControlCommand(occ);
							continue;
						}       
					}
					// Suppresses a server create for an asteroid this client destroyed until
					// MaxLatancy has passed. If it was destroyed at 10 s with MaxLatancy 2, syncs
					// up to 12 s are ignored; after that the flag clears and the next sync
					// re-places it.
					if (!GameParameters.bServerAuthorityAsteroids && 
								so != null && 
								!so.gameObject.activeSelf && 
                                so.DestroyedByClient &&
								so.asteroidType == ac.asteroidType)
					{//NO ACCEPTING THESE COMMADNS FOR ASTEROID WE SENT US ALREADY AND WE ALREADY DESTROYED 
						LogHandler.Log($"ignoring asteroid {so.SpaceObjectId} {ac.asteroidType} creation for an asteroid we just destroyed");
						if(Time.fixedTime> ((Asteroid)so).TimeAsteroidDestroyed +GameParameters.MaxLatancy)
						{
							LogHandler.LogWarning($"reseting DestroyedByClient {so.SpaceObjectId} server wins");
							so.DestroyedByClient = false;//perhaps we did miss the message.
						}
					}
					else
					{ 
                        Asteroid.PlaceAnAsteroid(ac);
					}
				}
			}
			// Asteroid changes are cleared here, so the ProcessControlCommand calls below receive
			// the snapshot without them.
			occ.ClearAsteroidChanges();
			//update all the ships: so sorry, messy to satisfy bothe the freighters and the player ships in one loop.
			for (int i = 0; i < (GameParameters.MaxShips + GameParameters.MaxFreighters); i++)//all ships
			{
				// Visits the first MaxShips + MaxFreighters slots and hands each existing object
				// the snapshot.
				so = AllSpaceGameObjects[i];
				if (so != null)
				{
					// With client-authoritative freighters the client keeps the lower health. A
					// freighter destroyed here skips a server position that reports health above
					// zero. A server health above the local value is overwritten, so local 40
					// against server 60 applies 40.
					if (Freighter.IsFreighter(so.SpaceObjectId) && !GameParameters.bServerAuthorityFreighters &&
							occ.AllPositions.ContainsKey(i))//seemingly can only come in one at a time
					{
						if (so.DestroyedByClient && occ.AllPositions[i].Health > 0)

						{
							LogHandler.Log($"Skipping freighter {i} position from server. so.DestroyedByClient {so.DestroyedByClient} so.GetHealth {so.GetHealth()} occ.AllPositions[i].Health {occ.AllPositions[i].Health}");
							continue;
						}
						else if (so.GetHealth() < occ.AllPositions[i].Health)
						{
							LogHandler.Log($"Ignoring freighter {i} health from server. so.Health {so.GetHealth()} occ.Health {occ.AllPositions[i].Health}");
							occ.AllPositions[i].Health = so.GetHealth();
						}
					}
					so.ProcessControlCommand(occ);
				}
			}

			foreach (var kvp in occ.AllPositions)//position players and then freighters. They should all exist...
			{
				int spaceId = kvp.Key;
				if (occ.IsAllPositionValidForShip(spaceId))
				{
					// Slots below FreighterStartIndex are ships. A ship named here that is not the
					// local one is created at the reported position with int.MinValue as its seed;
					// the local ship is never created from a sync. Freighter slots are created
					// only when empty.
					if (spaceId < GameParameters.FreighterStartIndex)
					{
						if (spaceId != PlayerShipID)
						{
							LogHandler.Log($"Creating a ship we didn't have before {spaceId}");

							ObjectControlCommand occCreate = new ObjectControlCommand(spaceId, occ.AllPositions[spaceId].Position.x, occ.AllPositions[spaceId].Position.y, MidgroundSpawner.instance.MapDetails, int.MinValue);
							CreateShip(occCreate);
							Ship new_ship = (Ship)(AllSpaceGameObjects[spaceId]);
							if (new_ship != null)
							{
								new_ship.healthBar = HealthBarImage;
								new_ship.shieldBar = ShieldBarImage;
								new_ship.boostBar = BoostBarImage;
								new_ship.EnergyBar = EnergyBar;
								new_ship.warningTextObj = WarningTextObject;
							}
						}
						else
						{
							LogHandler.LogWarning($"Unused update for the player ship {PlayerShipID} we may have just died then this is ok");

						}
					}
					else
					{
						so = AllSpaceGameObjects[spaceId];
						if (so == null)
						{
							Freighter.CreateFreighter(spaceId, occ.AllPositions[spaceId]);
						}
					}
				}
			}

		}
		else if (occ.SpaceObjectId < 0 || occ.SpaceObjectId >= AllSpaceGameObjects.Length)
		{
			LogHandler.LogError($"Received OCC with bad ID {occ.SpaceObjectId}");
			return;
		}
		else
		{
			// so may be null for commands that need no object; the movement and destroy group
			// checks it.
			so = AllSpaceGameObjects[occ.SpaceObjectId];
			switch (occ.Command)
			{
				case eCommand.ShipHasSpectator:
                    LogHandler.LogError($"Serverrecieved Deprecated ShipHasSpectator");
                    LogHandler.LogError($"Client recieved ShipHasSpectator");
                    break;
				case eCommand.ReportDamage:
					LogHandler.Assert(false, "Client received server onlu command ReportDamage ");
					if (so != null)
					{
						LogHandler.Log($"Id {occ.SpaceObjectId} reporting {occ.Damage} damage");
						so.TakeDamage(occ.Damage, ShotByAsteroid, false, true, false);
					}
					break;
				// A missing object is logged only for commands other than Destroy; a Destroy for
				// an object that is already gone is skipped quietly.
				case eCommand.PerformMovement:
				case eCommand.Destroy:
				case eCommand.FireOnly:
				case eCommand.DestroyCollision:
				case eCommand.DestroyCollisionBounceBuff:
					//so you should find in the server work for PerformMove (controls) Destoy (bullet hit), 
					if (so == null)
					{
						if (occ.Command != eCommand.Destroy)
						{
							LogHandler.LogWarning($"Null Ship {occ.SpaceObjectId} cmd {occ.Command}");
						}
						break;

					}
					so.ProcessControlCommand(occ, fromWebRTC);
					break;
				case eCommand.SetPlayerShipNumber:

					// Sets the local ship id, then starts the client's ready coroutine and redraws
					// the status line with the new id.
					PlayerShipID = occ.SpaceObjectId;
					LogHandler.Log("Player ship set to " + PlayerShipID);
                    

                    
					StartCoroutine(client.CoroutineSendReady());
					
					status.SetStatusText();
                    UIHandler.RestartAutoGraphicQuality(3f);
					
					break;
				case eCommand.StopCurrentGame:
					LogHandler.LogWarning("StopCurrentGame received");
					// The null-conditional call does nothing when no server object exists.
					server?.DisconnectAllClients();
					break;
                case eCommand.StopServer:
                    LogHandler.LogWarning("StopServer received");
                    ControlCenter.instance.OnShutdown();
                    break;

                case eCommand.RequestSyncBubbleOff:
                    LogHandler.LogWarning($"RequestSyncBubbleOff received was {GameParameters.SyncBubbleActive} ");
                    GameParameters.SyncBubbleRadius = GameParameters.MapSizeX * 2;
                    server.SendBroadcastMsg($"Sync Bubble radius set to  {GameParameters.SyncBubbleRadius}");
                    break;
                case eCommand.RequestSyncBubbleOn:
                    LogHandler.LogWarning($"RequestSyncBubbleOnn received was {GameParameters.SyncBubbleActive} ");
                    GameParameters.SyncBubbleActive = true;
                    server.SendBroadcastMsg("Sync Bubble Turned On");
                    break;
				
				case eCommand.RequestGodMode:
					LogHandler.LogWarning($"Player {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested God Mode toggle");
					// Toggles god mode and refills health and shield either way.
					AllSpaceGameObjects[occ.SpaceObjectId].GodMode = !AllSpaceGameObjects[occ.SpaceObjectId].GodMode;
					AllSpaceGameObjects[occ.SpaceObjectId].ResetHealth();
					AllSpaceGameObjects[occ.SpaceObjectId].ResetShield();
					break;
				case eCommand.RequestKillMe:
					LogHandler.Assert(false, "must be server to requestkillme");
					LogHandler.LogWarning($"Player {occ.SpaceObjectId} requested Kill me {PlayerNames[occ.SpaceObjectId]} ");
					// A live requester dies with its own id as the killer. Otherwise the ship it
					// is spectating, found through Ship.FindSpectatorForId, is killed and credited
					// to ShotByAsteroid.
					if (Ship.IsShipAlive(occ.SpaceObjectId))
					{
						LogHandler.LogWarning($"Killing player {occ.SpaceObjectId}");
						AllSpaceGameObjects[occ.SpaceObjectId].TakeDamage(float.MaxValue, occ.SpaceObjectId);//can commit sudoku and everything a single time
					}
					else
					{
						//Must be spectating a ship
						int targetId = Ship.FindSpectatorForId(occ.SpaceObjectId);
						if (targetId >= 0)
						{
							LogHandler.LogWarning($"Player {occ.SpaceObjectId} requested Kill me found spectated ship {targetId} ");
							AllSpaceGameObjects[targetId].TakeDamage(float.MaxValue, ShotByAsteroid, false, false, false, false, false);//can commit sudoku and everything a single time
						}
						else
						{
							LogHandler.LogError($"Unable to find ship or spectated ship to kill for player {occ.SpaceObjectId}");
						}
					}
					break;
				case eCommand.RequestDoomMode:
					LogHandler.LogWarning($"Player {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested Doom Mode");
					// Brings doom forward to three seconds of unscaled time from now, but only
					// during a running match that is not already in doom.
					if (GameStarted && !InPregame && !DoomMode)
					{
						TimeToDoomMode = Time.unscaledTime + 3;
					}
					break;
				case eCommand.RequestPauseGameToggle:

					// The pause state reaches the doom countdown display, the asteroids and the
					// freighters together.
					PauseGame = !PauseGame;
					CountDownTextDoom.SuppressCountDown = PauseGame;
					Asteroid.PauseAll(PauseGame);
					Freighter.PauseAll(PauseGame);
					LogHandler.LogWarning($"Player {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested Pause game toggle now: {PauseGame}");

					break;
					
				case eCommand.CenterAllShps:
					LogHandler.LogWarning($"Player {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested Center all ships");

					CenterAllShips();
					break;
					
				// Both AI toggles flip IsAIactive; they differ only in the IsAIDeadly value they
				// set.
				case eCommand.ToggleAI:
					LogHandler.LogWarning($"client {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested toggle AI");
					IsAIactive = !IsAIactive;
					IsAIDeadly = true;
					break;

				case eCommand.ToggleAIPacifist:
					LogHandler.LogWarning($"client {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested toggle Pacifist AI");
					IsAIactive = !IsAIactive;
					IsAIDeadly = false;

					break;
				
				case eCommand.ForceGameStart:
					LogHandler.LogWarning($"client {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested Force Game Start0");

					StartTheGame();
					break;

				case eCommand.RequestFreighterSpawn:
                    LogHandler.LogWarning($"client {occ.SpaceObjectId} {PlayerNames[occ.SpaceObjectId]} requested Spawn Freighter");
                    // Searches freighter slots from the last one downwards for an empty slot. With
                    // FreighterStartIndex 20 and MaxFreighters 4 it tries 23, 22, 21, 20 and gives
                    // -1 if all are taken. The new freighter spawns offset diagonally from the
                    // requester by RRSpawnDistanceFromSource on each axis.
                    var ndx = GameParameters.FreighterStartIndex + GameParameters.MaxFreighters - 1;
					while(AllSpaceGameObjects[ndx] != null)
					{
						ndx--;
						if(ndx < GameParameters.FreighterStartIndex) 
						{
							ndx = -1;
                            LogHandler.LogError("No room for requested freighter spawn");
                            break;
						}
					}
					if(ndx > 0)
					{
						Vector2 spawn = so.GetPosition() + new Vector2(GameParameters.RRSpawnDistanceFromSource, GameParameters.RRSpawnDistanceFromSource);
						Freighter.CreateFreighter(ndx, spawn, new Vector2(GameParameters.FreighterMaxSize, GameParameters.FreighterMaxSize));
                        LogHandler.Log($"Created freighter {ndx} at {spawn}");
                    }
					break;
				case eCommand.KeepAlive:
					//UDP only - NAT can get messed up when the connection goes idle
					break;
				default:
					LogHandler.LogError($" ** Unknown eCommand {occ.Command}");
					break;

			}
		}
			


	}
   
    /// <summary>
    /// Warps the local ship to the next existing freighter in round-robin order, offset diagonally
    /// back by RRSpawnDistanceFromSource. With 3 freighters and the last warp to 1, it tries 2,
    /// then 0, then 1, and stops at the first that exists.
    /// </summary>
    public void GotoFreighter()
    {
		if (PlayerShipID > -1)
		{
			for (int i = 0; i < GameParameters.MaxFreighters; i++)
			{
				// Incrementing before the modulo walks 0, 1, up to MaxFreighters - 1, and then
				// wraps.
				LastfreighterWarpedTo = ++LastfreighterWarpedTo % GameParameters.MaxFreighters;
				SpaceObject soF = AllSpaceGameObjects[GameParameters.FreighterStartIndex + LastfreighterWarpedTo];
				if (soF != null)
				{
					LogHandler.Log($"Warping to freighter {soF.SpaceObjectId} freighter number {LastfreighterWarpedTo}");
					AllSpaceGameObjects[PlayerShipID].SetPosition(soF.GetPosition() - new Vector2(GameParameters.RRSpawnDistanceFromSource, GameParameters.RRSpawnDistanceFromSource));
					break;
				}
			}
		}
    }
	
    public void DisconnectAllClients()
    {
        if (server != null)
        {
            server.DisconnectAllClients();
        }
    }

	/// <summary>
	/// Client Only command, transmit a request to the server to start a bounty at some future time. This client perfers no bounty to get the advantage of the red triblaster.
	/// </summary>
	public void RequestBountyStart()
	{
		// B: asks the server to start a bounty; BR: in RequestBountyReset asks for a reset.
		LogHandler.Assert(true, "Client only cmd");
		client.TransmitString("B:");
	}
    public void RequestBountyReset()
    {
        LogHandler.Assert(true, "Client only cmd");
        int id = PlayerShipID;
        Ship player = (Ship)AllSpaceGameObjects[id];
        // The extra buff slot and the weapon are cleared locally before the request goes out, so
        // the change shows at once.
        player.Buffs[ExtraBuffSlot] = BuffType.none;
        player.Weapon = WeaponSelectedEnum.SingleShot;
        client.TransmitString("BR:");
    }

	
    public void RequestFireEvent(int id)
	{
        LogHandler.Assert(false, "Server only fire request");
        server.RequestFireEvent(id);

	}
	
	/// <summary>
	/// Drops the string silently while no client exists.
	/// </summary>
	public void TransmitString(string msgStr)
	{
		if(client != null)
		{
			client.TransmitString(msgStr);
		}
	}

	public void TransmitMessageToAllClients(string msgStr, bool useUDP = false, bool dropIfLagging = false)
	{
	
		server.TransmitMessageToAllClients(msgStr, useUDP, dropIfLagging);
	}
	
	

	public void TransmitCmdToAllClients(ObjectControlCommand occ, bool udp = false, bool ContainsDebug = false)
	{
		server.TransmitCmdToAllClients(occ, udp, ContainsDebug);

	}
	public void TransmitCmdToOneClient(int playerId, ObjectControlCommand occ, bool useUDP = false, bool containsDebug = false)
	{
	
		server.TransmitCmdToOneClient(playerId, occ, useUDP, containsDebug);
	}
    
	public void ForceNextSyncReliable()
    {
        client.ForceNextSyncReliable();
    }

	public void SendBroadcastMsg(string msgBody)
	{

        client.SendBroadcastMsg(msgBody);
    }

    /// <summary>
    /// Marks the match over and, if doom was off, forces it on with the countdown hidden. It then
    /// shows GAME OVER and destroys every object by feeding a Destroy command for each occupied
    /// slot through HandleOcc.
    /// </summary>
    public void EndGame()
    {
        LogHandler.LogWarning("EndGame Processing EndGame");
        GameStarted = false;
        InPregame = false;
        gameOver = true;
        if (!DoomMode)
        {
            ControlCenter.instance.MarkGameFull();
            DoomMode = true;
            CountDownTextDoom.SuppressCountDown = true;
        }
        if (UIHandler.uIHandler != null)
        {
            UIHandler.uIHandler.ChangeCustomText("GAME OVER");
        }

        LogHandler.Log($" Removing all ships {AllSpaceGameObjects.Length}");
        for (int i = 0; i < AllSpaceGameObjects.Length; i++)
        {
            if (AllSpaceGameObjects[i] != null)
            {
				ObjectControlCommand occ = new ObjectControlCommand(i, ObjectControlCommand.eCommand.Destroy);
				// Going through HandleOcc sends each destroy down the same path as a Destroy from
				// the server.
				HandleOcc(occ);
			}
        }
    }

    /// <summary>
    /// Zeroes the kill count of every ship slot in the current PlayerStats object.
    /// </summary>
    public void ResetPlayerStats()
    {
        for (int i = 0; i < GameParameters.MaxShips; i++)
        {
            PlayerStats.PlayerKillsById[i] = 0;
        }
    }

    public void OpenBroadcastInput()
    {
        if (broadcastInput != null)
        {
            broadcastInput.transform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns null for an empty slot without logging, and for an out-of-range id with an error
    /// log.
    /// </summary>
    public GameObject GetShipGameObjectByID(int SpaceObjectId)
    {
        if (SpaceObjectId >= 0 && SpaceObjectId < AllSpaceGameObjects.Length)
        {
            if (AllSpaceGameObjects[SpaceObjectId] != null)
            {
                return AllSpaceGameObjects[SpaceObjectId].gameObject;
            }
        }
        else
        {
            LogHandler.LogError($"Invalid id to GetShipGameObjectByID {SpaceObjectId}");
        }
        return null;
    }

    public void ChangeCamera(int id)
    {
        CameraFollowObj.ChangeCamera(id);
    }

    /// <summary>
    /// Reads false while no Status exists. Setting it creates one when needed, and Awake and Start
    /// keep an existing one.
    /// </summary>
    public bool GameliftStatus
    {
        get
        {
            if (status == null)
            {
                return false;
            }
            return status.GameliftStatus;
        }
        set
        {
            if (status == null)
            {
                status = new Status(instance);
            }
            status.GameliftStatus = value;
        }
    }

    /// <summary>
    /// Restores full opacity on each UI item hidden during pregame; each non-null entry must carry
    /// a CanvasGroup.
    /// </summary>
    public void EnableUI()
    {
        foreach (GameObject go in UIHandler.instance.UIToDisablePreGame)
        {
            if (go == null)
            {
                LogHandler.LogError("null UIHandler.instance.UIToDisablePreGame entry being skipped");
                continue;
            }
            go.GetComponent<CanvasGroup>().alpha = 1;
        }
    }
    /// <summary>
    /// Revives a ship slot and returns where it placed the ship; spectator-only slots are refused
    /// with Vector2.zero. State is reset first, then a random point near the safe zone is chosen.
    /// When freighter spawning applies to the ship's kind, or OverideUseCurrentLocation is set, the
    /// ship stays where it is. A point inside the red zone is replaced by the origin.
    /// </summary>
    public static Vector2 RespawnShip(int SpaceObjectId, bool OverideUseCurrentLocation = false)
    {
        LogHandler.Assert(false, "RespawnShip called on client");
        if (Ship.IsShipSpectatorOnly(SpaceObjectId))
        {
            LogHandler.LogError($"Trying to spawn spectator only ship {SpaceObjectId}");
            return Vector2.zero;
        }
        // Reads as (human and player setting) or (AI and AI setting), because && binds tighter
        // than ||.
        bool AspawnUsingFreighters = !Ship.IsShipAI(SpaceObjectId) && GameParameters.sShipInitialSpawnByFreighter ||
                                    Ship.IsShipAI(SpaceObjectId) && GameParameters.sAIInitialSpawnByFreighter;
        if (OverideUseCurrentLocation)
        {
            AspawnUsingFreighters = false;
        }


        LogHandler.Log($"Respawning name {instance.PlayerNames[SpaceObjectId]}: {SpaceObjectId}");
        Ship so = (Ship)instance.AllSpaceGameObjects[SpaceObjectId];
        Vector2 RespawnLoc = so.GetPosition();

        so.ActivateSpaceObject(true);
        // Resets this slot's ActiveShips entry, so it no longer holds a killer id.
        instance.ActiveShips[SpaceObjectId] = PlayerNotSeenYetFromServer;

        Ship.RemoveSpectator(SpaceObjectId, -1);
        so.ResetHealth();
        so.ResetBuffs();
        so.ResetShield();
        so.ResetEnergy();
        so.ResetEarnedEnergy();
        so.ResetFireTimer();
        so.WaitingToRespawn = false;
        so.TimeToRespawn = -1;
        if (Ship.IsShipAI(SpaceObjectId) && !so.ShipIsAIControlled)
        {
            Debug.LogError($"Setting ShIp AI bit {SpaceObjectId}");
            so.ShipIsAIControlled = true;
        }
        if (!AspawnUsingFreighters)
        {
            var rZone = PlaceZones.instance.safeZone;//lastredzone
            // Spawn radius is the zone's x scale capped at half the smaller map side, less 100,
            // with 100 as the floor. A 1000 by 800 map with zone scale 300 gives min(400, 300) =
            // 300 and a radius of 200.
            float rZoneSize = Mathf.Min(Mathf.Min(GameParameters.MapSizeX, GameParameters.MapSizeY)/2, rZone.transform.localScale.x);
            float maxSpawndist = Mathf.Abs(Mathf.Max(100, (Mathf.Abs(rZoneSize) - 100)));
            bool goodPos = false;
            // Tries up to MaxRespawnTries random points. An off-map point resets to the origin and
            // the loop tries again; the first point with no collider within MaxRespawnSafeDistance
            // wins. If none qualifies, the last point tried is used.
            for (int i = 0; i < GameParameters.MaxRespawnTries; i++)
            {
                RespawnLoc = UnityEngine.Random.insideUnitCircle * maxSpawndist + (Vector2)rZone.transform.position;
                if (SpaceObject.IsOutOfMap(RespawnLoc))
                {
                    LogHandler.LogError($"Spawn point was outside map{SpaceObjectId} @ {RespawnLoc}");
                    RespawnLoc = Vector2.zero;
                    continue;
                }
                if (Physics2D.OverlapCircle(RespawnLoc, GameParameters.MaxRespawnSafeDistance) == null)
                {
                    goodPos = true;
                    break;
                }
            }
            if (!goodPos)
            {
                LogHandler.LogError($"Unable to find an empty spot to spawn {instance.PlayerNames[SpaceObjectId]}: {SpaceObjectId} using {RespawnLoc}");
            }
        }
        if (SpaceObject.IsInsideRedZone(RespawnLoc))
        {
            LogHandler.LogWarning($"Tried to spawn ship {SpaceObjectId} at {RespawnLoc} which is in the redzone. moved to 0,0 instead");
            RespawnLoc = Vector2.zero;
        }
        so.SetPosition(RespawnLoc);
        // The new facing is random within [-180, 180] degrees.
        so.SetAngle(UnityEngine.Random.Range(-180f, 180f));
        
        return RespawnLoc;
    }
}
