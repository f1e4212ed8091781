/*
 * Switches the main menu between its pages by activating one page GameObject at a time. Each Open
 * method skips work when its page is already current, moves CurrentPage into PreviousPage, and
 * calls DeselectAll to hide every page and glow and reset tab labels and flags. It then activates
 * its own page and shows or hides the navbar through NavbarLoginButton. Start runs the login
 * check, clears everything and selects the first tab with its click invoked. Update handles a
 * pending GoToScreen request, a one-time customization switch, and tab cycling from the ChangePage
 * input.
 */
using Assets.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NavbarHandler : MonoBehaviour
{
    /// <summary>
    /// HomePage is compared by reference with SignedInHomePage; when it is that object, the
    /// signed-in extras run, namely the inventory fetch and customization.
    /// </summary>
    public GameObject HomePage;
    public GameObject SignedOutHomePage;
    public GameObject SignedInHomePage;
    public GameObject PowerButton;
    public GameObject SignOutButton;
    public GameObject UpperLoginButton;
    public GameObject LowerLoginButton;

    public TMP_Text HomeText;
    public GameObject HomeGlow;

    public GameObject StorePage;
    public GameObject SteamStorePage;

    public TMP_Text StoreText;
    public GameObject StoreGlow;


    public GameObject LeaderboardPage;
    public TMP_Text LeaderboardText;
    public GameObject LeaderboardGlow;

    public GameObject AccountPageCanvas;
    public TMP_Text AccountText;
    public GameObject AccountGlow;

    public GameObject RewardPageCanvas;
    public TMP_Text RewardText;
    public GameObject RewardGlow;


    public GameObject LoginPage;
    public GameObject SignupPage;
    public GameObject SettingsPage;
    public GameObject ChangeEmailPage;

    /// <summary>
    /// CurrentPage starts null, so the first Open call is not skipped by the already-current check;
    /// PreviousPage holds the page left by the latest successful Open call.
    /// </summary>
    private GameObject CurrentPage;
    private GameObject PreviousPage;

    public GameObject RecoveryPage;
    public GameObject ShipDisplay;

    /// <summary>
    /// Array order is the cycling order for the ChangePage input, and Start selects index 0, so the
    /// array must hold at least one tab.
    /// </summary>
    [SerializeField] private NavBarTabButton[] navBarButtonScripts;

    public Color NotSelectedColor = new Color(139, 139, 139);
    public Color SelectedColor = new Color(122, 255, 156);
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it refers only to a live handler.
    /// </summary>
    public static NavbarHandler instance;

    /// <summary>
    /// Static request read by Update: the value SignupPage opens the signup page and is then
    /// cleared, while any other value is ignored and left as it is.
    /// </summary>
    public static string GoToScreen = "";


    public void Awake()
    {
        LogHandler.Log("navbar handler awake");
        instance = this;
    }

    /// <summary>
    /// SceneStarted turns true only at the end of Start, so an OpenHomePage call made during Start,
    /// such as one from the first tab's click, skips ActivateCustomization;
    /// CustomizationElementsSwitched lets Update run that activation once instead.
    /// </summary>
    private bool SceneStarted = false;
    private bool CustomizationElementsSwitched = false;

    // Start is called before the first frame update
    void Start()
    {
        LogHandler.Log("navbar handler Start");
        LogHandler.Log("navbar handler Setting version Info");
        GameObject VersionDisplay = GameObject.Find("VersionDisplay");
        if (VersionDisplay != null)
        {
            TMP_Text VersionDisplayText = VersionDisplay.GetComponent<TMP_Text>();
            if (VersionDisplayText != null)
            {
                VersionDisplayText.SetText("FinalPilot.126.1g(126.1g)");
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
        if (SteamManager.Initialized)
        {
            LogHandler.LogWarning("Running under steam and hiding signout buttons");
            SignOutButton.SetActive(false);
        }
        // DeselectAll clears every tab's flag first; SetSelected then marks tab 0 and invokes its
        // button's onClick.
        ControlCenter.instance.NavbarLoginCheck();
        DeselectAll();
        navBarButtonScripts[0].SetSelected(true, true);
        SceneStarted = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (GoToScreen == "SignupPage")
        {
            OpenSignupPage();
            GoToScreen = "";
        }
        // Runs ActivateCustomization on the first frame that HomePage is the signed-in home page;
        // the flag is never reset, so later activations come from OpenHomePage.
        if (!CustomizationElementsSwitched && HomePage == SignedInHomePage)
        {
            UIHandler.instance.ActivateCustomization();
            CustomizationElementsSwitched = true;
        }
        if (InputHandler.InputMap.UI.ChangePage.triggered)
        {
            // The input is rounded to a step: 1.0 gives 1 for the next tab, -1.0 gives -1 for the
            // previous tab, and 0.3 gives 0.
            var forward = Mathf.RoundToInt(InputHandler.InputMap.UI.ChangePage.ReadValue<float>());

            for (int i = 0; i < navBarButtonScripts.Length; i++)
            {
                if (navBarButtonScripts[i].IsSelected)
                {
                    i += forward;
                    // Adding the length before the modulo keeps the index in range in both
                    // directions: with 5 tabs, 0 stepping back gives (-1 + 5) % 5 = 4, and 4
                    // stepping forward gives (5 + 5) % 5 = 0.
                    i = (i + navBarButtonScripts.Length) % navBarButtonScripts.Length;
                    navBarButtonScripts[i].SetSelected(true, true);
                }
            }
        }
    }

    private void OnDestroy()
    {
        instance = null;
        LogHandler.Log("NavbarHanler onDestroy");
    }

    /**
     * This method sets all subpages in the navbar to be gone
     */
    private void DeselectAll()
    {
        // Each reference is null-checked, so any page, glow or label left unassigned is skipped.
        if (HomePage != null)
        {
            HomePage.SetActive(false);
        }
        if (StorePage != null)
        {
            StorePage.SetActive(false);
        }
        if (LeaderboardPage != null)
        {
            LeaderboardPage.SetActive(false);
        }
        if (AccountPageCanvas != null)
        {
            AccountPageCanvas.SetActive(false);
        }
        if (RewardPageCanvas != null)
        {
            RewardPageCanvas.SetActive(false);
        }
        if (LoginPage != null)
        {
            LoginPage.SetActive(false);
        }
        if (SignupPage != null)
        {
            SignupPage.SetActive(false);
        }
        if (SettingsPage != null)
        {
            SettingsPage.SetActive(false);
        }
        if (HomeGlow != null)
        {
            HomeGlow.SetActive(false);
        }
        if (StoreGlow != null)
        {
            StoreGlow.SetActive(false);
        }
        if (ChangeEmailPage != null)
        {
            ChangeEmailPage.SetActive(false);
        }
        if (LeaderboardGlow != null)
        {
            LeaderboardGlow.SetActive(false);
        }
        if (AccountGlow != null)
        {
            AccountGlow.SetActive(false);
        }
        if (RewardGlow != null)
        {
            RewardGlow.SetActive(false);
        }
        if (ShipDisplay != null)
        {
            ShipDisplay.SetActive(false);
        }
        if (RecoveryPage != null)
        {
            RecoveryPage.SetActive(false);
        }
        if (SignedInHomePage != null)
        {
            SignedInHomePage.SetActive(false);
        }
        if (SignedOutHomePage != null)
        {
            SignedOutHomePage.SetActive(false);
        }

        if (HomeText != null)
        {
            HomeText.color = NotSelectedColor;
        }
        if (StoreText != null)
        {
            StoreText.color = NotSelectedColor;
        }
        if (LeaderboardText != null)
        {
            LeaderboardText.color = NotSelectedColor;
        }
        if (AccountText != null)
        {
            AccountText.color = NotSelectedColor;
        }
        if (RewardText != null)
        {
            RewardText.color = NotSelectedColor;
        }

        // Tabs are cleared through SetSelected(false), which resets only the flag and never
        // invokes a click.
        foreach (NavBarTabButton tab in navBarButtonScripts)
        {
            if (tab != null)
            {
                tab.SetSelected(false);
            }
        }
    }

    /**
     * This method is invoked when the home button is clicked
     */
    public void OpenHomePage()
    {
        // An already-open page returns before PreviousPage is touched, so OpenPreviousPage still
        // targets the page before it.
        if (CurrentPage == HomePage)
        {
            return;
        }
        PreviousPage = CurrentPage;
        CurrentPage = HomePage;
        DeselectAll();

        HomePage.SetActive(true);
        HomeGlow.SetActive(true);
        // Only the home page activates ShipDisplay; DeselectAll hides it for every other page.
        ShipDisplay.SetActive(true);
        HomeText.color = SelectedColor;
        NavbarLoginButton.instance.ShowNavbar();
        // The inventory is requested on every signed-in home visit, while customization is
        // activated here only after Start has finished.
        if (HomePage == SignedInHomePage)
        {
            InventoryHandler.instance.GetInventory(false);
            if (SceneStarted)
            {
                UIHandler.instance.ActivateCustomization();
            }
        }
    }

    /**
     * This method is invoked when the Store button is clicked
     */
    public void OpenStorePage()
    {
        if (CurrentPage == StorePage)
        {
            return;
        }
        // The store_opened event is posted only on a real switch, after the already-on-store
        // check.
        ControlCenter.instance.PostCustomTitleEvent("store_opened", "PlayerId", ControlCenter.CurrentPlayerPlayfabId());
        PreviousPage = CurrentPage;
        CurrentPage = StorePage;
        DeselectAll();

        StorePage.SetActive(true);
        StoreGlow.SetActive(true);
        StoreText.color = SelectedColor;
        NavbarLoginButton.instance.ShowNavbar();
    }

    /**
     * This method is invoked when the leaderboard button is clicked
     */
    public void OpenLeaderboardPage()
    {
        if (CurrentPage == LeaderboardPage)
        {
            return;
        }
        PreviousPage = CurrentPage;
        CurrentPage = LeaderboardPage;
        DeselectAll();

        LeaderboardPage.SetActive(true);
        LeaderboardGlow.SetActive(true);
        LeaderboardText.color = SelectedColor;
        NavbarLoginButton.instance.ShowNavbar();
    }

    /**
     * This method is invoked when the reward button is clicked
     */
    public void OpenRewardPage()
    {
        // When the login check returns false, this method leaves the current page, PreviousPage
        // and all visibility unchanged.
        if (ControlCenter.instance.IsPlayerLoggedInIfNotOpenLogin())
        {
            if (CurrentPage == RewardPageCanvas)
            {
                return;
            }
            PreviousPage = CurrentPage;
            CurrentPage = RewardPageCanvas;
            DeselectAll();

            RewardPageCanvas.SetActive(true);
            RewardGlow.SetActive(true);
            RewardText.color = SelectedColor;
            NavbarLoginButton.instance.ShowNavbar();
        }
    }

    /**
     * This method is invoked when the account button is clicked
     */
    public void OpenAccountPage()
    {
        if (ControlCenter.instance.IsPlayerLoggedInIfNotOpenLogin())
        {
            if (CurrentPage == AccountPageCanvas)
            {
                return;
            }
            PreviousPage = CurrentPage;
            CurrentPage = AccountPageCanvas;
            DeselectAll();

            AccountPageCanvas.SetActive(true);
            NavbarLoginButton.instance.ShowNavbar();
        }
    }

    /**
     * This method is invoked when the login button is clicked
     */
    public void OpenLoginPage()
    {
        LogHandler.LogWarning("OpenLoginPage, current page " + CurrentPage.name);
        if (CurrentPage == LoginPage)
        {
            return;
        }
        PreviousPage = CurrentPage;
        CurrentPage = LoginPage;
        DeselectAll();
        LogHandler.LogWarning($"OpenLoginPage steam: {SteamManager.Initialized}");
        // The old login error text is cleared only when an AccountPage instance and its field
        // exist, so the form opens without a leftover message.
        if (AccountPage.instance != null && AccountPage.instance.LoginErrorMessageField != null)
        {
            AccountPage.instance.LoginErrorMessageField.text = string.Empty;
        }
        LoginPage.SetActive(true);
        // The login page has no tab of its own, so it lights the account tab's glow and label, and
        // the navbar stays hidden while it is shown.
        AccountGlow.SetActive(true);
        AccountText.color = SelectedColor;
        NavbarLoginButton.instance.HideNavbar();
        // Under Steam the login starts at once, unless the last Steam attempt reported that the
        // user was not found.
        if (SteamManager.Initialized && !SteamScript.instance.LastErrorUserNotFound)
        {
            AccountPage.instance.Login();
        }
    }

    public void OpenSignupPage()
    {
        if (CurrentPage == SignupPage)
        {
            return;
        }
        PreviousPage = CurrentPage;
        CurrentPage = SignupPage;
        DeselectAll();

        SignupPage.SetActive(true);
        AccountGlow.SetActive(true);
        AccountText.color = SelectedColor;
        NavbarLoginButton.instance.HideNavbar();
    }

    public void OpenSettingsPage()
    {
        if (CurrentPage == SettingsPage)
        {
            return;
        }
        PreviousPage = CurrentPage;
        CurrentPage = SettingsPage;
        DeselectAll();

        // Settings and change-email light no tab, so after DeselectAll every tab label stays at
        // NotSelectedColor.
        SettingsPage.SetActive(true);
        NavbarLoginButton.instance.ShowNavbar();
    }

    public void OpenRecoveryPage()
    {
        if (CurrentPage == RecoveryPage)
        {
            return;
        }
        PreviousPage = CurrentPage;
        CurrentPage = RecoveryPage;
        DeselectAll();

        RecoveryPage.SetActive(true);
        // The recovery form is reset on each visit through a PasswordRecovery component that must
        // sit on RecoveryPage itself; navbar visibility is left unchanged.
        RecoveryPage.GetComponent<PasswordRecovery>().ResetRecoveryPage();

    }

    public void OpenChangeEmailPage()
    {
        if (CurrentPage == ChangeEmailPage)
        {
            return;
        }
        PreviousPage = CurrentPage;
        CurrentPage = ChangeEmailPage;
        DeselectAll();

        ChangeEmailPage.SetActive(true);
        NavbarLoginButton.instance.ShowNavbar();
    }

    /**
     * Checks what the last visited page was and returns there
     */
    public void OpenPreviousPage()
    {
        // Each branch calls an Open method that rewrites CurrentPage and PreviousPage itself, so
        // repeated calls swap two pages: going from store to settings and back opens the store
        // with PreviousPage now settings. No branch matches ChangeEmailPage, so returning from it
        // does nothing.
        if (PreviousPage == HomePage)
        {
            OpenHomePage();
            NavbarLoginButton.instance.ShowNavbar();
        }
        else if (PreviousPage == StorePage)
        {
            OpenStorePage();
            NavbarLoginButton.instance.ShowNavbar();
        }
        else if (PreviousPage == LeaderboardPage)
        {
            OpenLeaderboardPage();
            NavbarLoginButton.instance.ShowNavbar();
        }
        else if (PreviousPage == AccountPageCanvas)
        {
            OpenAccountPage();
            NavbarLoginButton.instance.ShowNavbar();
        }
        else if (PreviousPage == RewardPageCanvas)
        {
            OpenRewardPage();
            NavbarLoginButton.instance.ShowNavbar();
        }
        else if (PreviousPage == LoginPage)
        {
            OpenLoginPage();
            NavbarLoginButton.instance.HideNavbar();
        }
        else if (PreviousPage == SignupPage)
        {
            // Signup and recovery never reopen themselves; returning from either goes to the home
            // page.
            OpenHomePage();
            NavbarLoginButton.instance.ShowNavbar();
        }
        else if (PreviousPage == SettingsPage)
        {
            OpenSettingsPage();
            NavbarLoginButton.instance.ShowNavbar();
        }
        else if (PreviousPage == RecoveryPage)
        {
            OpenHomePage();
            NavbarLoginButton.instance.ShowNavbar();
        }
    }
}
