/*
 * Runs the settings screen for graphics quality, anti-aliasing, shield glow, vsync, full-screen
 * resolution, control scheme, volume and ship sensitivity. Start builds the dropdown options from
 * the InputScheme names and the ScreenSizes table, then loads values from PersistentData and
 * PlayerPrefs. Each change handler writes the new value to PersistentData and usually to
 * PlayerPrefs as well. Going full screen is a trial: TestButtonPressed switches to exclusive full
 * screen and opens a confirmation panel, and Update counts down ten unscaled seconds before
 * reverting to the windowed size in ScreenSizePrevious unless OK is pressed first. The static
 * SetAA, SetQuality and SetGlowToggle reach the UI through instance, which is assigned only in
 * Start.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using UnityEngine.Rendering;
using DefaultNamespace;
using Assets.Scripts;
public class SettingsMenu : MonoBehaviour
{
    [Header("Graphics")]
    public Dropdown QualityDropdown;
    public Dropdown AADropdown;
    public Toggle VsyncToggle;
    public Toggle GlowToggle;
    public GameObject AutomaticQualityObj;
    public Toggle AutoQualityToggle;
    public Button QualityLeftButton;
    public Button QualityRightButton;
    public Button AALeftButton;
    public Button AARightButton;
    public GameObject FullScreenObject;
    public Toggle FullScreeenToggle;
    public GameObject ScreenSizeObject;
    public Dropdown ScreenSizeDropdown;
    public GameObject ConfirmationPanel;
    public GameObject SettingsPanel;
    public TMP_Text ConfirmationText;
    public GameObject ScreenResolutionSettings;
    private TextMeshProUGUI QualityLabel;
    private TextMeshProUGUI AALabel;
    private Text QualityDropdownText;
    private Text AADropdownText;
    (int x, int y) ScreenSizePrevious;
    /// <summary>
    /// Grey marking a disabled label; SetGraphicsInteractable swaps a label's colour only when it
    /// exactly equals this colour or white, so any other colour is left alone.
    /// </summary>
    static readonly Color32 disabledColor = new Color32(200, 200, 200, 255);

    /// <summary>
    /// Start appends one dropdown option per entry in this order, so if the dropdown starts empty,
    /// index i in ScreenSizeDropdown is ScreenSizes[i]; SetFullScreen relies on that when it reads
    /// the dropdown value.
    /// </summary>
    private static readonly (int x, int y)[] ScreenSizes =
{
        (1280, 720),  (1366, 768), (1440, 900),
        (1536, 864),  (1920, 1080),(2560, 1440),(3840, 2160)
    };
    public const int MaxGraphicSettingsForAutoQual = 4;

    [Header("Controls")]
    public Dropdown ControlSchemeDropdown;
    public Image ControlSchemeDiagramImage;
    /// <summary>
    /// ControlSchemeChanged indexes this by the dropdown value, so it needs a sprite for every
    /// InputScheme name, in the same order.
    /// </summary>
    public Sprite[] ControlSchemeDiagrams;

    [Header("Sound")]
    public Slider MasterVolumeSlider;

    [Header("Sensitivity")]
    public Slider ShipSensitivitySlider;

    [Header("Help")]
    public GameObject HelpTab;

    [Header("Credits")]
    public GameObject CreditsTab;
    public TMP_Text CreditsText;
    /// <summary>
    /// Unscaled time at which a pending full-screen trial is reverted; using unscaled time keeps
    /// the countdown running while Time.timeScale is zero.
    /// </summary>
    float RealTimeToCancelTest;

    [Header("Panel Items")]
    public TMP_Text TitleBarText;

    public GameObject pausePanel;

    /// <summary>
    /// Stays null until Start runs, so before then the static setters update only PersistentData
    /// and PlayerPrefs and do not touch the UI.
    /// </summary>
    public static SettingsMenu instance;
    private void Awake()
    {
        LogHandler.Log("SettingsMenu Awake");
    }

    void Start()
    {

        LogHandler.Log("SettingsMenu start");
        instance = this;
        ShutOffAutoQualExceptForAdmins();

        // The saved scheme is cast to int and used as the option index, which matches only while
        // the enum values run 0, 1, 2 in declaration order.
        foreach (var controlScheme in Enum.GetNames(typeof(InputScheme)))
        {
            ControlSchemeDropdown.options.Add(new Dropdown.OptionData(controlScheme));
        }
        ControlSchemeDropdown.value = (int)PersistentData.SelectedControlScheme;


        // Credits appear only outside a game, meaning in the main menu.
        CreditsTab.SetActive(!UIHandler.InGame);

        foreach (var option in ScreenSizes)
        {

            string optionString = $"{option.x},{option.y}";
            ScreenSizeDropdown.options.Add(new Dropdown.OptionData(optionString));
        }
        // This preset is overwritten by SetupFullScreenFromRegistry further down, which picks the
        // saved or current size instead.
        ScreenSizeDropdown.value = 1;
        ScreenSizeDropdown.RefreshShownValue();

        SettingsPanel.SetActive(true);
        ConfirmationPanel.SetActive(false);
        // The toggle starts off and the resolution list is hidden; SetupFullScreenFromRegistry
        // then sets the toggle from Screen.fullScreen.
        FullScreeenToggle.isOn = false;
        ScreenResolutionSettings.SetActive(FullScreeenToggle.isOn);

        SetupFullScreenFromRegistry();

        MasterVolumeSlider.value = PersistentData.VolumeLevel;
        ShipSensitivitySlider.value = PersistentData.ShipSensitivity;

        LogHandler.Log($"SettingsMenu PersistentData.ShipShieldGlow is {PersistentData.ShipShieldGlow}");
        // The saved prefs value wins, and PersistentData is only the fallback; because instance is
        // already set, SetAA also syncs the dropdown.
        SetAA(PlayerPrefs.GetInt("AntiAliasingSetting", PersistentData.AntiAliasingSetting));
        SetQuality(PersistentData.GraphicsQuality);
        GlowToggle.isOn = PersistentData.ShipShieldGlow;
    }

    void Update()
    {
        // Both calls run every frame, but SetGraphicsInteractable writes a control only when its
        // state differs, so its log lines appear only on a change.
        FullScreenObject.SetActive(true);
        SetGraphicsInteractable();

        ShutOffAutoQualExceptForAdmins();

        if (ConfirmationPanel.activeSelf)
        {
            // Example: the test starts at t=100, so the deadline is 110; at t=103.7, 6.3 seconds
            // remain and the label shows (int)(6.8) = 6, which rounds to the nearest second.
            float realTimeRemain = RealTimeToCancelTest - Time.unscaledTime;
            if (realTimeRemain > 0)
            {
                if (ConfirmationText != null)
                    ConfirmationText.text = $"Keep changes?\n Screen will reset in {(int)(realTimeRemain + 0.5)} seconds";
            }
            else
            {
                // A timeout acts like Cancel: revert to the window, then close, which also saves
                // the toggle state and the windowed size.
                RestoreWindowedMode();
                CloseConfirmationPanel();
            }
        }
    }

    /// <summary>
    /// Points the size dropdown at the entry matching the saved width and height, or the current
    /// screen size when nothing is saved; each axis falls back on its own.
    /// </summary>
    public void SetupFullScreenFromRegistry()
    {
        LogHandler.Log($"SetupFullScreenFromRegistry");

        FullScreeenToggle.isOn = Screen.fullScreen;
        int x = Screen.width;
        int y = Screen.height;

        LogHandler.Log($"SetupFullScreenFromRegistry width {x} x height {y}  fullScreen: {Screen.fullScreen}");
        // Default restore size is the first table entry, 1280x720, unless prefs hold a width or
        // height, and each key replaces only its own axis.
        ScreenSizePrevious = ScreenSizes[0];

        if (PlayerPrefs.HasKey("FullScreenWidth"))
        {
            x = PlayerPrefs.GetInt("FullScreenWidth");
            ScreenSizePrevious.x = x;
        } if (PlayerPrefs.HasKey("FullScreenHeight"))
        {
            y = PlayerPrefs.GetInt("FullScreenHeight");
            ScreenSizePrevious.y = y;
        }

        // Needs an exact match on both axes; a saved 1600x900 matches nothing, so the index stays
        // 0 and the dropdown shows 1280x720.
        int index = 0;
        for (int i = 0; i < ScreenSizes.Length; i++)
        {
            if (ScreenSizes[i].x == x && ScreenSizes[i].y == y)
            {
                index = i;
                break;
            }
        }

        ScreenSizeDropdown.value = index;

        LogHandler.Log($"SetupFullScreenFromRegistry FullScreen {FullScreeenToggle.isOn} {x} x {y} index: {index}");
    }

    /// <summary>
    /// Runs on OK, Cancel and timeout; it stores the toggle as the string "True" or "False", and it
    /// stores the windowed size rather than the full-screen one.
    /// </summary>
    void CloseConfirmationPanel()
    {
        ConfirmationPanel.SetActive(false);
        SettingsPanel.SetActive(true);

        PlayerPrefs.SetString("FullScreen", FullScreeenToggle.isOn.ToString());
        PlayerPrefs.SetInt("FullScreenWidth", ScreenSizePrevious.x);
        PlayerPrefs.SetInt("FullScreenHeight", ScreenSizePrevious.y);
    }

    public void TestButtonPressed()
    {
        // SetFullScreen records the windowed size before switching, so a revert can return to it.
        SetFullScreen();

        ConfirmationPanel.SetActive(true);
        SettingsPanel.SetActive(false);
        // Gives the user ten seconds to confirm before Update reverts the change.
        RealTimeToCancelTest = Time.unscaledTime + 10;
    }

    public void ConfirmationCancelPressed()
    {
        RestoreWindowedMode();

        CloseConfirmationPanel();
    }


    public void ConfirmationOkPressed()
    {
        CloseConfirmationPanel();
    }
    void ShutOffAutoQualExceptForAdmins()
    {
        // Only when this flag is set is the auto-quality control shown to admins alone; otherwise
        // its visibility is left as the scene has it.
        if (GameParameters.cGraphicsAutoAdminOnly)
        {
            if (AutomaticQualityObj.activeSelf != PersistentData.IsPlayerAdmin)
            {
                AutomaticQualityObj.SetActive(PersistentData.IsPlayerAdmin);
                LogHandler.Log($"ShutOffAutoQualExceptForAdmins PersistentData.IsPlayerAdmin: {PersistentData.IsPlayerAdmin} AutomaticQualityObj.activeSelf: {AutomaticQualityObj.activeSelf}  ");
            }
        }
    }

    void SetGraphicsInteractable()
    {
        // Every graphics control is set interactable, and any label still in disabledColor is
        // turned back to white.
        bool interactable = true;

        if (GlowToggle.interactable != interactable)
        {
            GlowToggle.interactable = interactable;
            LogHandler.Log($"GlowToggle {GlowToggle.interactable}");
        }

        if (QualityDropdown.interactable != interactable)
        {
            QualityDropdown.interactable = interactable;
            LogHandler.Log($"QualityDropdown {QualityDropdown.interactable}");

        }

        if (QualityLabel != null)
        {
            if (QualityLabel.color == disabledColor & interactable)
            {
                QualityLabel.color = Color.white;
            }
            else if (QualityLabel.color == Color.white & !interactable)
            {
                QualityLabel.color = disabledColor;
            }
        }

        if (QualityDropdownText != null)
        {
            if (QualityDropdownText.color == disabledColor & interactable)
            {
                QualityDropdownText.color = Color.white;
            }
            else if (QualityDropdownText.color == Color.white & !interactable)
            {
                QualityDropdownText.color = disabledColor;
            }
        }

        if (QualityLeftButton.interactable != interactable)
        {
            QualityLeftButton.interactable = interactable;
            LogHandler.Log($"QualityLeftButton {QualityLeftButton.interactable}");
        }

        if (QualityRightButton.interactable != interactable)
        {
            QualityRightButton.interactable = interactable;
            LogHandler.Log($"QualityRightButton {QualityRightButton.interactable}");
        }

        if (AALabel != null)
        {
            if (AALabel.color == disabledColor & interactable)
            {
                AALabel.color = Color.white;
            }
            else if (AALabel.color == Color.white & !interactable)
            {
                AALabel.color = disabledColor;
            }
        }

        if (AADropdownText != null)
        {
            if (AADropdownText.color == disabledColor & interactable)
            {
                AADropdownText.color = Color.white;
            }
            else if (AADropdownText.color == Color.white & !interactable)
            {
                AADropdownText.color = disabledColor;
            }
        }


        if (AADropdown.interactable != interactable)
        {
            AADropdown.interactable = interactable;
            LogHandler.Log($"AADropdown {AADropdown.interactable}");
        }

        if (AALeftButton.interactable != interactable)
        {
            AALeftButton.interactable = interactable;
            LogHandler.Log($"AALeftButton {AALeftButton.interactable}");
        }

        if (AARightButton.interactable != interactable)
        {
            AARightButton.interactable = interactable;
            LogHandler.Log($"AARightButton {AARightButton.interactable}");
        }

    }

    /// <summary>
    /// Selects a tab by turning on its Toggle; a tab object without a Toggle is ignored.
    /// </summary>
    public void ChangeTab(GameObject tab)
    {
        Toggle toggle = tab.GetComponent<Toggle>();
        if (toggle != null)
        {
            toggle.isOn = true;
        }
    }

    /// <summary>
    /// Hides the pause panel and unlocks the cursor so the menu can be used with the mouse.
    /// </summary>
    public void OpenSettings()
    {
        LogHandler.LogWarning("Settings Panel Opened");

        ShutOffAutoQualExceptForAdmins();

        gameObject.SetActive(true);

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        Cursor.lockState = CursorLockMode.None;
    }

    public void CloseSettings()
    {
        LogHandler.Log("Settings Panel Closed");

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        // In the main menu, closing returns through the navbar to the page shown before.
        if (!UIHandler.InGame) // Means in Main Menu
        {
            LogHandler.Log("Back hit on pop up settings");
            NavbarHandler.instance.OpenPreviousPage();
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Steps the size selection by one and clamps it; ScreenSizeDropdownChanged has an empty body,
    /// so the chosen size is applied only when the Test button calls SetFullScreen.
    /// </summary>
    public void SizeDirection(bool left)
    {
        LogHandler.LogWarning($" QualityDirection button hit, Was it left? {left}");
        if (left)
            ScreenSizeDropdown.value -= 1;
        else
            ScreenSizeDropdown.value += 1;

        ScreenSizeDropdown.value = Mathf.Max(0,
                                                Mathf.Min(ScreenSizeDropdown.value,
                                                    ScreenSizeDropdown.options.Count));

        ScreenSizeDropdownChanged();
    }

    public void ScreenSizeDropdownChanged()
    {
    }
    /// <summary>
    /// Acts only while the toggle is active and enabled. Turning it off restores the window at
    /// once, and turning it on only records the current size as the size to return to, because the
    /// switch waits for the Test button.
    /// </summary>
    public void FullScreenToggleChanged()
    {
        LogHandler.Log($"FullScreenToggleChanged Screen currently: {ScreenSizePrevious.x} x {ScreenSizePrevious.y}");
        if (FullScreeenToggle.isActiveAndEnabled)
        {
            bool isON = FullScreeenToggle.isOn;
            LogHandler.Log($"FullScreenToggleChanged to {isON}");

            ScreenResolutionSettings.SetActive(FullScreeenToggle.isOn);

            if (!isON)
            {
                RestoreWindowedMode();
            }
            else
            {
                ScreenSizePrevious = (Screen.width, Screen.height);

            }

        }
        else
        {
            LogHandler.Log("FullScreenToggleChanged inactive so setting to false");

            ScreenResolutionSettings.SetActive(false);
        }
    }

    /// <summary>
    /// Each dimension is raised to at least 500, so a stored size of 0x0 restores to a 500x500
    /// window.
    /// </summary>
    public void RestoreWindowedMode()
    {
        FullScreeenToggle.isOn = false;

        LogHandler.Log($"Restoring window mode {ScreenSizePrevious.x} x {ScreenSizePrevious.y}");
        Screen.SetResolution(Mathf.Max(500, ScreenSizePrevious.x), Mathf.Max(500, ScreenSizePrevious.y), false);

    }

    /// <summary>
    /// If the screen is already full screen, the earlier windowed size is kept, so a second test
    /// does not replace it with the full-screen size.
    /// </summary>
    public void SetFullScreen()
    {
        if (!Screen.fullScreen)
        {
            ScreenSizePrevious = (Screen.width, Screen.height);
        }

        LogHandler.Log($"Setting Screen currently: {ScreenSizePrevious.x} x {ScreenSizePrevious.y} fullscreen: {ScreenSizePrevious}");

        int index = ScreenSizeDropdown.value;
        Screen.SetResolution(ScreenSizes[index].x, ScreenSizes[index].y, FullScreenMode.ExclusiveFullScreen);

    }


    /// <summary>
    /// Stores the dropdown index as the anti-aliasing setting in PersistentData and PlayerPrefs,
    /// then shows it in the dropdown when instance exists.
    /// </summary>
    public static void SetAA(int value)
    {
        PersistentData.AntiAliasingSetting = value;
        PlayerPrefs.SetInt("AntiAliasingSetting", PersistentData.AntiAliasingSetting);
        LogHandler.Log($"SetAA QualitySettings.antiAliasing {PersistentData.AntiAliasingSetting} ");

        if (instance != null)
        {
            LogHandler.Log($"AA changed {PersistentData.AntiAliasingSetting}");
            instance.AADropdown.value = PersistentData.AntiAliasingSetting;
            instance.AADropdown.RefreshShownValue();
        }
    }
    public void AADropdownChanged()
    {
        SetAA(AADropdown.value);
    }

    /// <summary>
    /// Applies the scheme to InputHandler.instance straight away and shows its diagram; nothing is
    /// written to PlayerPrefs here.
    /// </summary>
    public void ControlSchemeChanged()
    {
        InputHandler.instance.SelectedInputScheme = (InputScheme)ControlSchemeDropdown.value;
        ControlSchemeDiagramImage.sprite = ControlSchemeDiagrams[ControlSchemeDropdown.value];
    }


    /// <summary>
    /// Same step-and-clamp pattern as SizeDirection, but the result is applied at once through
    /// QualityDropdownChanged.
    /// </summary>
    public void QualityDirection(bool left)
    {
        LogHandler.LogWarning($" QualityDirection button hit, Was it left? {left}");
        if (left)
            QualityDropdown.value -= 1;
        else
            QualityDropdown.value += 1;

        QualityDropdown.value = Mathf.Max(0,
                                                Mathf.Min(QualityDropdown.value,
                                                    QualityDropdown.options.Count));

        QualityDropdownChanged();
    }
    public void AADirection(bool left)
    {
        LogHandler.LogWarning($" AADirection button hit, Was it left? {left}");
        if (left)
            AADropdown.value -= 1;
        else
            AADropdown.value += 1;

        AADropdown.value = Mathf.Max(0,
                                                Mathf.Min(AADropdown.value,
                                                    AADropdown.options.Count));

        AADropdownChanged();
    }


    public void ControlSchemeDirection(bool left)
    {
        if (left)
            ControlSchemeDropdown.value -= 1;
        else
            ControlSchemeDropdown.value += 1;

        ControlSchemeDropdown.value = Mathf.Max(0,
                                                Mathf.Min(ControlSchemeDropdown.value,
                                                    ControlSchemeDropdown.options.Count));

        ControlSchemeChanged();
    }
    /// <summary>
    /// Resets the FPS computation before changing the level, passes true so Unity also applies
    /// costly changes, saves the level, and mirrors it in the dropdown when instance exists.
    /// </summary>
    public static void SetQuality(int value)
    {
        LogHandler.Log($"SetQuality() GraphicsQuality from  {PersistentData.GraphicsQuality} to {value} AutoQuality: true {Time.unscaledTime} NextTimeAutoQualityCheck");

        UIHandler.ResetFPScompuatation();

        PersistentData.GraphicsQuality = value;
        QualitySettings.SetQualityLevel(PersistentData.GraphicsQuality, true);
        PlayerPrefs.SetInt("GraphicsQuality", PersistentData.GraphicsQuality);
        if (instance != null)
        {
            instance.QualityDropdown.value = PersistentData.GraphicsQuality;
            instance.QualityDropdown.RefreshShownValue();
        }
    }

    public void QualityDropdownChanged()
    {
        SetQuality(QualityDropdown.value);
    }

    /// <summary>
    /// 1 waits for every vertical blank, and 0 turns vsync off; the choice is not saved.
    /// </summary>
    public void VsyncToggleChanged()
    {
        QualitySettings.vSyncCount = VsyncToggle.isOn ? 1 : 0;
    }

    /// <summary>
    /// Without instance this does nothing at all, so PersistentData and prefs keep their old value.
    /// </summary>
    public static void SetGlowToggle(bool value)
    {
        if (instance != null)
        {
            instance.GlowToggle.isOn = value;
            instance.GlowToggleChanged();
        }
    }
    public void GlowToggleChanged()
    {
        PersistentData.ShipShieldGlow = GlowToggle.isOn;
        PlayerPrefs.SetInt("ShipShieldGlow", PersistentData.ShipShieldGlow ? 1 : 0);
        LogHandler.Log($"GlowToggleChanged() QualitySettings PersistentData.ShipShieldGlow {PersistentData.ShipShieldGlow} ");
    }
    /// <summary>
    /// Only stores the value; applying it to audio is left to code that reads
    /// PersistentData.VolumeLevel.
    /// </summary>
    public void MasterVolumeChanged()
    {
        PlayerPrefs.SetFloat("VolumeLevel", MasterVolumeSlider.value);
        PersistentData.VolumeLevel = MasterVolumeSlider.value;
    }



    /// <summary>
    /// Saves the slider value to PlayerPrefs and PersistentData; ship control code reads it from
    /// PersistentData.ShipSensitivity.
    /// </summary>
    public void ShipSensitivityChanged()
    {
        PlayerPrefs.SetFloat("ShipSensitivity", ShipSensitivitySlider.value);
        PersistentData.ShipSensitivity = ShipSensitivitySlider.value;
    }


}
