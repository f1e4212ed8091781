/*
 * Drives the menu and game scenes through the instance stored in Awake. JoinGameNow and
 * ReturnToMenu set the static InGame and UiActive flags and load scene 2 or 1. Start then reads
 * InGame to either hide the pregame UI or show stored menu errors. Loadout buttons write one key
 * at a time into PersistentData.PlayerTemplate and save it through ControlCenter, while the
 * Move*SelectionSquare methods reparent a highlight onto the clicked item. Update counts frames in
 * one-second windows to get CurrentFPS, and once RestartAutoGraphicQuality has scheduled a check,
 * it steps graphics quality down or up by one while in game; this state is static, so it carries
 * across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// UI hub of the menu scene and of the game scene: scene changes between them, the server address
/// the client connects to, the loadout choice, menu errors and the in-game panels.
/// </summary>
public class UIHandler : MonoBehaviour
{
    public const int MenuSceneIndex = 1;
    public const int GameSceneIndex = 2;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at the destroyed object;
    /// uIHandler returns the same reference, so both are null before the first Awake and after the
    /// last handler is destroyed.
    /// </summary>
    public static UIHandler instance;
    public static UIHandler uIHandler
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Static, so it survives scene loads: JoinGameNow sets it before loading the game scene,
    /// ReturnToMenu and LoadMenu clear it, and Start and Update read it in whichever scene is
    /// loaded.
    /// </summary>
    public static bool InGame = false;
    public static bool UiActive = true;
    /// <summary>
    /// Frames per second over the last finished window of about one second of unscaled time; 0
    /// until the first window ends.
    /// </summary>
    public static float CurrentFPS;

    [Header("Menu")]
    public GameObject MenuErrorPanel;
    public TMP_Text MenuErrorText;
    public GameObject CustomizationPanel;
    public GameObject AddFriendsDialogPanel;

    [Header("Loadout")]
    public string[] ShipSelectionBody;
    public string[] ShipSelectionColors;
    public GameObject SpriteSelectionSquare, ThrustSelectionSquare, ColorSelectionSquare, IonSelectionSquare, ExplosionSelectionSquare, BulletSelectionSquare;
    public GameObject InventoryItemPrefab;

    [Header("Game")]
    public GameObject LoadingPanel;
    public GameObject PausePanel;
    public GameObject EndgameCallToActionPanel;
    public MatchStatsHandler MatchStats;
    public TMP_Text CustomText;
    public TMP_Text SpectatingButtonText;
    public List<GameObject> UIToDisablePreGame;
    [HideInInspector] public bool IWon;

    /// <summary>
    /// Frames seen since TimeFPSCountStarted; Update divides it by the elapsed unscaled time, and
    /// ResetFPScompuatation restarts both.
    /// </summary>
    private static int FramesCounted;
    private static float TimeFPSCountStarted;
    /// <summary>
    /// float.MaxValue means no check is scheduled, since Time.unscaledTime never reaches it;
    /// RestartAutoGraphicQuality sets a real time and LoadMenu puts MaxValue back.
    /// </summary>
    private static float TimeNextAutoQualityCheck = float.MaxValue;
    /// <summary>
    /// Raising quality is allowed only after a lowering has set this, and nothing in this class
    /// sets it back to false, so it stays set across matches.
    /// </summary>
    private static bool QualityAutoLowered;

    void Awake()
    {
        LogHandler.Log($"UIHandler Awake InGame: {InGame}");
        // Unity runs Awake for every object in a loaded scene before any Start, so scripts that
        // read instance in their Start find it.
        instance = this;
        // The stats screen opens only at the end of a match.
        MatchStats.gameObject.SetActive(false);
    }

    void Start()
    {
        // In the menu, a player with no ship type key (null or empty) gets a random body and skin.
        if (!InGame && string.IsNullOrEmpty(PersistentData.PlayerTemplate.ShipTypeKey))
        {
            SelectRandomGuestShip();
        }
        if (InGame)
        {
            // Pregame UI stays hidden until GameController.EnableUI shows it when the match begins.
            foreach (GameObject go in UIToDisablePreGame)
            {
                // Null entries and objects without a CanvasGroup are skipped and stay visible.
                CanvasGroup group = go != null ? go.GetComponent<CanvasGroup>() : null;
                if (group != null)
                {
                    // Alpha 0 only makes the group invisible; the object stays active, and the
                    // group's interactable and raycast settings are left as they are.
                    group.alpha = 0;
                }
            }
        }
        else if (!string.IsNullOrEmpty(PersistentData.ErrorMessageForMenu) || !string.IsNullOrEmpty(PersistentData.ErrorMessageForClashForCash))
        {
            // Either message being non-empty is enough; ActivateMenuError shows both together.
            ActivateMenuError();
        }
    }

    void Update()
    {
        FramesCounted++;
        // Unscaled time keeps the measure right even when Time.timeScale is changed, for example
        // to 0.
        float elapsed = Time.unscaledTime - TimeFPSCountStarted;
        if (elapsed >= 1f)
        {
            // The frame counted above belongs to this window, e.g. 58 frames over 1.02 s give
            // CurrentFPS 56.86; the window then restarts from this frame's time.
            CurrentFPS = FramesCounted / elapsed;
            ResetFPScompuatation();
            // TimeNextAutoQualityCheck is not moved forward after a check, so once it is reached,
            // each later window in game runs AutoGraphicQuality again, about once a second, until
            // LoadMenu or RestartAutoGraphicQuality changes it.
            if (InGame && Time.unscaledTime >= TimeNextAutoQualityCheck)
            {
                AutoGraphicQuality();
            }
        }
    }

    void OnDestroy()
    {
        // An older handler destroyed after a newer one's Awake must not clear the newer reference.
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// InGame is cleared at once, even when a delay is given, so Update stops the quality checks
    /// straight away.
    /// </summary>
    public static void ReturnToMenu(float delay = 0f)
    {
        LogHandler.LogWarning($"ReturnToMenu in {delay}s. Error: {PersistentData.ErrorMessageForMenu}");
        InGame = false;
        // A positive delay runs as a coroutine on the instance in real time, ignoring
        // Time.timeScale; with no instance the menu loads immediately. If the instance's
        // GameObject is destroyed or deactivated before the delay ends, Unity stops the coroutine
        // and it never loads the menu.
        if (delay > 0f && instance != null)
        {
            instance.StartCoroutine(LoadMenuAfter(delay));
            return;
        }
        LoadMenu();
    }

    private static IEnumerator LoadMenuAfter(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        LoadMenu();
    }

    /// <summary>
    /// Sets the flags again because this also runs at the end of a delayed return, and cancels any
    /// scheduled quality check before the menu scene loads.
    /// </summary>
    private static void LoadMenu()
    {
        InGame = false;
        UiActive = true;
        TimeNextAutoQualityCheck = float.MaxValue;
        SceneManager.LoadScene(MenuSceneIndex);
    }

    /// <summary>
    /// Loads the game scene, whose GameController starts matchmaking.
    /// </summary>
    public void JoinGameNow()
    {
        LogHandler.LogWarning($"JoinGameNow ForceServerSelectedTrue: {Matchmaker.ForceServerSelectedTrue}");
        // The flags are set before LoadScene so that Awake and Start in the game scene already see
        // InGame as true.
        InGame = true;
        UiActive = true;
        SceneManager.LoadScene(GameSceneIndex);
    }

    /// <summary>
    /// The rejoiner goes back to the menu and from there joins a game again.
    /// </summary>
    public void JoinGameFromGame()
    {
        LogHandler.LogWarning("JoinGameFromGame");
        new GameObject("SceneRejoiner").AddComponent<SceneRejoiner>();
    }

    public void SubmitServerIP(string ip)
    {
        LogHandler.Log("SubmitServerIP " + ip);
        // Kept in two places, PersistentData and GameController's static field; the text is not
        // checked at all.
        PersistentData.ServerIP = ip;
        GameController.ServerIP = ip;
    }

    public void SubmitServerPort(string port)
    {
        // int.TryParse accepts surrounding spaces and a sign, e.g. " 7777" gives 7777 and "-5"
        // gives -5, since no range is checked here; text such as "77a" is logged and both stored
        // ports keep their old value.
        if (!int.TryParse(port, out int portNumber))
        {
            LogHandler.LogError("SubmitServerPort bad port " + port);
            return;
        }
        LogHandler.Log("SubmitServerPort " + portNumber);
        PersistentData.ServerPort = portNumber;
        GameController.ServerPort = portNumber;
    }

    public void ActivateMenuError()
    {
        // string.Join treats a null message as empty, and Trim removes the newline left by a
        // missing one, e.g. null and "Server full" give "Server full"; two empty messages give an
        // empty text.
        string message = string.Join("\n", new[] { PersistentData.ErrorMessageForMenu, PersistentData.ErrorMessageForClashForCash }).Trim();
        LogHandler.LogWarning("ActivateMenuError " + message);
        MenuErrorText.text = message;
        MenuErrorPanel.SetActive(true);
    }

    public void ToggleAddFriendsDialogPanel(bool active)
    {
        AddFriendsDialogPanel.SetActive(active);
    }

    public void ActivateCustomization()
    {
        LogHandler.Log("ActivateCustomization");
        CustomizationPanel.SetActive(true);
    }

    public void SelectRandomGuestShip()
    {
        // Starts from a new ShipTemplate built from GuestTemplate; an empty body or colour array
        // leaves that key as the guest template had it. Integer Random.Range excludes its upper
        // bound, so 4 bodies give indices 0 to 3.
        ShipTemplate template = new ShipTemplate(PersistentData.GuestTemplate);
        if (ShipSelectionBody.Length > 0)
        {
            template.ShipTypeKey = ShipSelectionBody[UnityEngine.Random.Range(0, ShipSelectionBody.Length)];
        }
        if (ShipSelectionColors.Length > 0)
        {
            template.ShipSkinKey = ShipSelectionColors[UnityEngine.Random.Range(0, ShipSelectionColors.Length)];
        }
        PersistentData.PlayerTemplate = template;
        LogHandler.Log("SelectRandomGuestShip " + template);
    }

    public void SelectShip(string id)
    {
        SelectItem(id, t => t.ShipTypeKey = id);
    }

    public void SelectThrust(string id)
    {
        SelectItem(id, t => t.ShipThrusterKey = id);
    }

    public void SelectSkin(string id)
    {
        SelectItem(id, t => t.ShipSkinKey = id);
    }

    public void SelectIon(string id)
    {
        SelectItem(id, t => t.ShipIonTrailKey = id);
    }

    public void SelectExplosion(string id)
    {
        SelectItem(id, t => t.ShipExplosionKey = id);
    }

    public void SelectBullet(string id)
    {
        SelectItem(id, t => t.ShipBulletKey = id);
    }

    /// <summary>
    /// setKey receives the current PlayerTemplate and sets one key on it before the save.
    /// ControlCenter.instance must be set at this point, because the save is called on it without a
    /// null check.
    /// </summary>
    private void SelectItem(string id, Action<ShipTemplate> setKey)
    {
        setKey(PersistentData.PlayerTemplate);
        LogHandler.Log($"Loadout selected {id}: {PersistentData.PlayerTemplate}");
        ControlCenter.instance.SaveCustomizationForClientOnlyIfLoggedIn();
    }

    public void MoveSpriteSelectionSquare(GameObject item)
    {
        MoveSquare(SpriteSelectionSquare, item);
    }

    public void MoveThrustSelectionSquare(GameObject item)
    {
        MoveSquare(ThrustSelectionSquare, item);
    }

    public void MoveColorSelectionSquare(GameObject item)
    {
        MoveSquare(ColorSelectionSquare, item);
    }

    public void MoveIonSelectionSquare(GameObject item)
    {
        MoveSquare(IonSelectionSquare, item);
    }

    public void MoveExplosionSelectionSquare(GameObject item)
    {
        MoveSquare(ExplosionSelectionSquare, item);
    }

    public void MoveBulletSelectionSquare(GameObject item)
    {
        MoveSquare(BulletSelectionSquare, item);
    }

    private static void MoveSquare(GameObject square, GameObject item)
    {
        // worldPositionStays false keeps the square's local values, and zeroing localPosition
        // centres it on the item. The square then moves with the item, and since each category has
        // a single square, selecting another item moves the highlight away from the previous one.
        square.transform.SetParent(item.transform, false);
        square.transform.localPosition = Vector3.zero;
        square.SetActive(true);
    }

    public static void CreateShipIcon(ShipTemplate template, RawImage icon, Image iconMask)
    {
        // A null template or no AssetLabeler leaves the icon unchanged; a key missing from either
        // dictionary leaves only that part (mask sprite or texture) as it was.
        if (template == null || AssetLabeler.instance == null)
        {
            return;
        }
        if (AssetLabeler.instance.ShipSpriteLabelsDict.TryGetValue(template.ShipTypeKey, out Sprite sprite))
        {
            iconMask.sprite = sprite;
        }
        if (AssetLabeler.instance.ShipTextureLabelsDict.TryGetValue(template.ShipSkinKey, out Texture2D skin))
        {
            icon.texture = skin;
        }
    }

    public void LoadingUI(bool active)
    {
        LoadingPanel.SetActive(active);
    }

    public void TogglePause()
    {
        PausePanel.SetActive(!PausePanel.activeSelf);
    }

    public void ChangeCustomText(string text)
    {
        CustomText.text = text;
    }

    public void SetPlayerMatchTime(float seconds)
    {
        // The m\:ss format shows the minutes component and whole seconds, e.g. 75.4 gives "1:15";
        // hours are dropped, so 3725 gives "2:05".
        MatchStats.GameTimeText.text = TimeSpan.FromSeconds(seconds).ToString(@"m\:ss");
    }

    public void EndgameCallToAction()
    {
        EndgameCallToActionPanel.SetActive(true);
    }

    public void ActivateStatsPanel(bool active)
    {
        LogHandler.Log($"ActivateStatsPanel {active}");
        MatchStats.gameObject.SetActive(active);
        if (active)
        {
            GameController gc = GameController.instance;
            // The >= 0 test stops a negative WinnerId from matching a negative PlayerShipID, e.g.
            // both -1 gives the defeat panel.
            MatchStats.SetVictoryOrDefeatPanel(gc.WinnerId >= 0 && gc.WinnerId == gc.PlayerShipID);
            MatchStats.InitializeMatchStats();
        }
    }

    public void ShutdownDiscord()
    {
        LogHandler.Log($"ShutdownDiscord: no Discord client is running (DiscordClientID {GameParameters.DiscordClientID})");
    }

    public static void ResetFPScompuatation()
    {
        FramesCounted = 0;
        TimeFPSCountStarted = Time.unscaledTime;
    }

    /// <summary>
    /// Quality is checked against the measured FPS once delay seconds have passed.
    /// </summary>
    public static void RestartAutoGraphicQuality(float delay)
    {
        // Restarts the frame window and schedules the check delay unscaled seconds ahead. The
        // check runs at the end of the first one-second window that closes after that time, so a
        // delay of 5 runs it about 5 to 6 s later.
        ResetFPScompuatation();
        TimeNextAutoQualityCheck = Time.unscaledTime + delay;
    }

    /// <summary>
    /// Moves quality at most one step per call. It goes down when FPS is below the lowering
    /// threshold and quality is above the minimum. Otherwise it goes up only after an earlier
    /// lowering, when FPS is above the raise threshold and quality is below both the maximum and
    /// SettingsMenu's cap. Because this is called about once a second, steady low FPS takes quality
    /// 4 to 3 and then 2 over two windows, down to the minimum.
    /// </summary>
    private static void AutoGraphicQuality()
    {
        int quality = PersistentData.GraphicsQuality;
        if (CurrentFPS < GameParameters.cGraphicsAutoLowerThresholdFPS && quality > GameParameters.cGraphicsMinQuality)
        {
            LogHandler.LogWarning($"AutoGraphicQuality FPS {CurrentFPS} lowering quality from {quality}");
            QualityAutoLowered = true;
            SettingsMenu.SetQuality(quality - 1);
        }
        else if (QualityAutoLowered && CurrentFPS > GameParameters.cGraphicsAutoRaiseThresholdFPS && quality < Math.Min(GameParameters.cGraphicsMaxQuality, SettingsMenu.MaxGraphicSettingsForAutoQual))
        {
            LogHandler.LogWarning($"AutoGraphicQuality FPS {CurrentFPS} raising quality from {quality}");
            SettingsMenu.SetQuality(quality + 1);
        }
    }
}
