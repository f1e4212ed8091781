/*
 * Runs the menu as a player would, through Commands scripts in which each line is one command
 * (call, set, get, show, key, wait), and Run concatenates their outputs. Pilot signs up an account
 * and logs in through the account pages. LogIn checks that the navbar shows the name and returns
 * the PlayFab id. State reads PlayFabStandIn's saved state.json so tests can check the mails and
 * accounts it recorded. Tests change the service side directly (granting currency or items, adding
 * a group, posting statistics) and then read what the screens show. SettingsNextStartTests runs
 * the Player program twice over one data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ServerModels;
using Xunit;

// Issue 7: the menu's jobs, from the start, through the Player's commands (what a person at the screen does and sees)
// over the project's classes and the stand-ins.
public class MenuJobsTests : SceneTest
{
    public MenuJobsTests()
    {
        Commands.RealTime = false;
    }

    static string Run(string script)
    {
        // Lines are trimmed so the indentation of verbatim strings does not reach Commands.
        // Outputs are joined with no separator, because get output already ends in a newline, as
        // in "False\nTrue\n".
        return string.Concat(script.Split('\n').Select(line => Commands.Execute(line.Trim())));
    }

    // Signs up and logs in; returns the account's PlayFab id.
    internal static string Pilot(string name)
    {
        // Logging out first makes signup start from the same page whatever the previous test left.
        // The password set here is the one LogIn types.
        Run($@"call ControlCenter.Logout
            wait 1
            call NavbarHandler.OpenLoginPage
            call NavbarHandler.OpenSignupPage
            set AccountPage.SignupUsernameField.text {name}
            set AccountPage.SignupEmailField.text {name}@example.com
            call AccountPage.ValidateEmail
            set AccountPage.SignupPasswordField.text secret1
            set AccountPage.SignupConfirmPasswordField.text secret1
            call AccountPage.ValidatePasswords
            call AccountPage.Signup
            wait 2");
        return LogIn(name);
    }

    static string LogIn(string name)
    {
        Run($@"call NavbarHandler.OpenLoginPage
            set AccountPage.LoginUsernameField.text {name}
            set AccountPage.LoginPasswordField.text secret1
            call AccountPage.Login
            wait 4");
        // Fails here if the login did not take, before the id is read.
        Assert.Contains("UsernameText: " + name, Run("show NavbarLoginButton"));
        // Trim drops the newline that get output ends with.
        return Run("get PersistentData.MyPlayerPlayfabID").Trim();
    }

    internal static JObject State()
    {
        return JObject.Parse(File.ReadAllText(Path.Combine(PlayFabStandIn.DataFolder, "state.json")));
    }

    [Fact]
    public void RecoveryMailIsRecordedAndContactEmailChangesOnceThePasswordIsConfirmed()
    {
        Pilot("mailer");
        // An address without '@' is refused on the page before any request is made.
        string page = Run(@"call NavbarHandler.OpenRecoveryPage
            set PasswordRecovery.EmailInput.text nomail
            call PasswordRecovery.DoRecovery
            show PasswordRecovery");
        Assert.Contains("TitleText: Email Invalid", page);
        Assert.Contains("TitleText: Got it!", Run("set PasswordRecovery.EmailInput.text mailer@example.com\ncall PasswordRecovery.DoRecovery\nwait 1\nshow PasswordRecovery"));
        // The recovery mail must be recorded for the account's address.
        Assert.Contains(State()["Mails"], m => (string)m["Kind"] == "AccountRecovery" && (string)m["To"] == "mailer@example.com");

        Run(@"call NavbarHandler.OpenAccountPage
            call NavbarHandler.OpenChangeEmailPage
            set AccountPage.ChangeEmailNewEmail.text new@example.com
            set AccountPage.ChangeEmailPassword.text wrong11
            call AccountPage.UpdateEmail
            wait 2");
        // A wrong password must refuse the change and show the service's error.
        Assert.Contains("Invalid username or password", Run("get AccountPage.ChangeInfoErrorMessage.text"));
        Run(@"set AccountPage.ChangeEmailNewEmail.text new@example.com
            set AccountPage.ChangeEmailPassword.text secret1
            call AccountPage.UpdateEmail
            wait 3");
        Assert.Contains("ChangeInfoErrorMessage: Contact email changed.", Run("show NavbarHandler.ChangeEmailPage"));
        // The stored account must now hold the new contact email.
        Assert.Contains(State()["Accounts"], a => (string)a["Username"] == "mailer" && (string)a["ContactEmail"] == "new@example.com");
    }

    [Fact]
    public void StoreRefusesAShortBalanceSellsOnceKlinksAreGrantedAndMarksTheItemOwned()
    {
        Pilot("buyer");
        // The quoted prefix of a call addressing the Magma entry's StoreItemData; each use appends
        // a method name and the closing quote.
        const string magma = "call \"ThrusterContentField/StoreEntryThruster(Clone)[Magma]:StoreItemData.";
        string store = Run("call StoreTab:Button.onClick.Invoke\nwait 0.1\nshow StoreHandler");
        Assert.Contains("ThrusterContentField/StoreEntryThruster(Clone)/NameText: Magma", store);
        Assert.Contains("ShipsContentField/StoreEntryShip(Clone)/NameText: Spire", store);
        // Selecting and previewing print nothing; the display ship then wears the Magma thruster.
        Assert.Equal("", Run(magma + "SelectThis\"\n" + magma + "SetDisplayShipThruster\""));
        Assert.Equal("ThrusterMagma", Run("get StoreDisplayShip.ShipThruster.state").Trim());

        // A new account has 0 Klinks, so the popup warns and the confirm button is disabled;
        // calling PreparePurchase anyway reports insufficient funds.
        string popup = Run("call StoreHandler.OpenPurchasePopup\nshow StoreHandler.PurchasePopup");
        Assert.Contains("NotEnoughKlinksText: Not enough Klinks", popup);
        Assert.Equal("False", Run("get StoreHandler.ConfirmPurchaseButton.interactable").Trim());
        Assert.Contains("Insufficient funds", Run("call StoreHandler.PreparePurchase\nwait 1\nget StoreHandler.PurchaseResultText.text"));

        // The payment page opens, unpaid: no Klinks arrive while the game checks the balance.
        Run("call BuyKlinksButton:Button.onClick.Invoke\nwait 6");
        Assert.Contains("OpenURL: https://secure.xsolla.com/paystation3/?access_token=", Log.ToString());
        Assert.Contains("KlinksText: 0", Run("show BuyKlinksButton"));
        // Currency granted while the game is still checking the balance shows up on the next
        // check.
        PlayFabStandIn.GrantVirtualCurrency("buyer", 500);
        Run("wait 6");
        Assert.Contains("KlinksText: 500", Run("show BuyKlinksButton"));
        // After the balance check ends, a new click requests a new token and opens the page again,
        // which makes two OpenURL lines.
        Run("wait 5\ncall BuyKlinksButton:Button.onClick.Invoke"); // the balance check is over: a new token, the page opens again
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Log.ToString(), "OpenURL: https://secure.xsolla.com/").Count);

        Run(magma + "SelectThis\"\ncall StoreHandler.OpenPurchasePopup");
        Assert.Equal("True", Run("get StoreHandler.ConfirmPurchaseButton.interactable").Trim());
        Assert.Contains("Purchase Successful!", Run("call StoreHandler.PreparePurchase\nwait 2\nget StoreHandler.PurchaseResultText.text"));
        // 500 Klinks before the purchase and 350 after, so Magma costs 150.
        Assert.Contains("KlinksText: 350", Run("show BuyKlinksButton"));
        Assert.Contains("ItemOwnedText: Owned", Run("call StoreTab:Button.onClick.Invoke\n" + magma + "SelectThis\"\nshow StoreHandler.ItemOwnedText"));
    }

    [Fact]
    public void LoadoutOffersTheFreeChoicesAndTheOwnedItems()
    {
        string offered()
        {
            // Each offered item as parent name and ItemID, sorted so the comparison does not
            // depend on scene order.
            return string.Join(" ", UnityEngine.Object.FindObjectsOfType<InventoryItem>().Select(i => i.transform.parent.name + ":" + i.ItemID).OrderBy(i => i));
        }
        const string free = "Bullet:Bullet Explosion:ExplosionBoom IonTrail:IonColorWhite ShipShape:ShipStarter Skin:Blue Skin:Green Skin:Red Skin:White Thruster:ThrusterPulseBlue";
        Pilot("owner");
        Assert.Equal(free, offered());
        PlayFabStandIn.GrantItem("owner", "ThrusterMagma");
        // Leaving for the store and returning home reloads the inventory with the granted item.
        Run("call NavbarHandler.OpenStorePage\ncall NavbarHandler.OpenHomePage\nwait 1");
        // The owned thruster sorts before the free one: "Thruster:ThrusterMagma
        // Thruster:ThrusterPulseBlue".
        Assert.Equal(free.Replace("Thruster:", "Thruster:ThrusterMagma Thruster:"), offered());
        // The first item under Thruster is now Magma, and pressing it sets the template's thruster
        // key.
        Run("call \"Thruster/InventoryItemPrefab(Clone):InventoryItem.ButtonPressThrust\"");
        Assert.Equal("ThrusterMagma", PersistentData.PlayerTemplate.ShipThrusterKey);
    }

    [Fact]
    public void FriendsAreAddedByNameEmailOrIdListedRemovedAndJoined()
    {
        string buddy = Pilot("buddy");
        // Standing for buddy's client in a match: its server and status go into its profile.
        Run("call UIHandler.SubmitServerIP 127.0.0.1\ncall UIHandler.SubmitServerPort 8899");
        // The status and the server typed in above are saved into this account's profile, and
        // friends read them from there.
        PersistentData.ThePlayerStatus = PersistentData.PlayerStatus.RespawnMode;
        Run("call ControlCenter.SaveCustomizationForClient\nwait 2");
        Pilot("ann");
        Pilot("cyd");
        Pilot("pilot");
        // Clears the last account's own server, so a successful join can only have used the
        // friend's saved address.
        PersistentData.ServerIP = null;
        PersistentData.ServerPort = 0;
        // Friends are added by username, by email and by PlayFab id, each through the dialog.
        foreach (string friend in new[] { "ann", "cyd@example.com", buddy })
        {
            Assert.Contains("MessageArea: Friend Added", Run($@"call UIHandler.ToggleAddFriendsDialogPanel true
                set AddFriendDialog.FriendsInputField.text {friend}
                call AddFriendDialog.OnFriendsConfirm
                wait 2
                show AddFriendDialog
                call UIHandler.ToggleAddFriendsDialogPanel false"));
        }
        Assert.Contains("MessageArea: User not found", Run("call UIHandler.ToggleAddFriendsDialogPanel true\nset AddFriendDialog.FriendsInputField.text nobody\ncall AddFriendDialog.OnFriendsConfirm\nwait 2\nshow AddFriendDialog"));
        Run("call UIHandler.ToggleAddFriendsDialogPanel false");
        // With three friends and the limit lowered to 3, opening the dialog shows the full-list
        // error. The limit is restored before the assertion so a failure cannot leave it lowered.
        GameParameters.cFriendsMaxCount = 3;
        string full = Run("call UIHandler.ToggleAddFriendsDialogPanel true\nshow UIHandler.MenuErrorPanel");
        GameParameters.cFriendsMaxCount = 200;
        Assert.Contains("MenuErrorText: Friends List Full", full);

        // The friends list refreshes on a timer, hence the wait before reading it.
        string list = Run("wait 6\nshow NavbarHandler.SignedInHomePage");
        Assert.Contains("/NameText: buddy", list);
        Assert.Contains("/StatusText: RespawnMode", list);
        Assert.Contains("/StatisticsText: <color=red>Kills: 0 <color=green>Wins: 0", list);
        Assert.Contains("/NameText: cyd", list);
        Assert.DoesNotContain("/NameText: ann", Run("call \"FriendsItemObjectPrefab(Clone)[ann]:FriendsListItem.OnRemoveFriend\"\nwait 6\nshow NavbarHandler.SignedInHomePage"));

        // The join button appears because the friend's profile holds a server.
        Assert.Equal("True", Run("get \"FriendsItemObjectPrefab(Clone)[buddy]:FriendsListItem.JoinButton.activeSelf\"").Trim());
        Assert.Equal("True\n", Run("call \"FriendsItemObjectPrefab(Clone)[buddy]:FriendsListItem.OnJoinButton\"\nget UIHandler.InGame"));
        Run("wait 0.1");
        Assert.Contains("current Ip:Port is 127.0.0.1:8899", Log.ToString());
        Assert.Contains("Matchmaker forced to say server picked", Log.ToString());
    }

    [Fact]
    public void LeaderboardsListKillsAndWinsWithThePlayersRowAndRewardsShowProgress()
    {
        // Each call signs up and logs in, so the later accounts replace the earlier sessions.
        var ids = new Dictionary<string, string> { ["ace"] = Pilot("ace"), ["rook"] = Pilot("rook") };
        // Standing for the game server, which reports the players' statistics at the end of their matches.
        foreach (var (name, kills, wins) in new[] { ("ace", 120, 3), ("rook", 7, 1) })
        {
            // Posted through the server API, as a game server would; any error fails the test at
            // once.
            PlayFabServerAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
            {
                PlayFabId = ids[name],
                Statistics = new List<StatisticUpdate>
                {
                    new StatisticUpdate { StatisticName = LeaderboardHandler.KillStatisticName, Value = kills },
                    new StatisticUpdate { StatisticName = LeaderboardHandler.WinStatisticName, Value = wins }
                }
            }, r => { }, e => Assert.Fail(e.ErrorMessage));
        }
        // Logs in as the second account again; LogIn still checks the navbar name.
        Pilot("rook");
        string board = Run("call NavbarHandler.OpenLeaderboardPage\nwait 2\nshow LeaderboardHandler");
        // The top kills row is the first account with 120, and the wins list is not shown.
        Assert.Contains("kLayoutGroupParent/LeaderboardObjectPrefab(Clone)/RankText: 1\nUICanvas/LeaderboardPage/kLayoutGroupParent/LeaderboardObjectPrefab(Clone)/NameText: ace\nUICanvas/LeaderboardPage/kLayoutGroupParent/LeaderboardObjectPrefab(Clone)/DataText: 120", board);
        Assert.DoesNotContain("wLayoutGroupParent", board);
        // The player's own row sits below the list with rank 2 and 7 kills.
        Assert.Contains("PlayerLeaderboardEntry/RankText: 2\nUICanvas/LeaderboardPage/PlayerLeaderboardEntry/NameText: rook\nUICanvas/LeaderboardPage/PlayerLeaderboardEntry/DataText: 7\n", board);
        Assert.Contains("StatText: Eliminations", board);
        board = Run("set \"Lifetime Kills:Toggle.isOn\" false\nset \"Lifetime Wins:Toggle.isOn\" true\nshow LeaderboardHandler");
        // Switching to wins shows the second account's 1 win, and the kills list is hidden.
        Assert.Contains("wLayoutGroupParent/LeaderboardObjectPrefab(Clone)/NameText: rook\nUICanvas/LeaderboardPage/wLayoutGroupParent/LeaderboardObjectPrefab(Clone)/DataText: 1", board);
        Assert.DoesNotContain("kLayoutGroupParent", board);
        Assert.Contains("StatText: Wins", board);
        Assert.Contains("PlayerLeaderboardEntry/DataText: 1\n", board);

        string rewards = Run("call NavbarHandler.OpenRewardPage\nwait 2\nshow RewardsHandler");
        // Reward0 follows lifetime kills (7 toward 200) and Reward5 follows wins (1 toward 10).
        Assert.Contains("Reward0/TriggerAmount: 200\nUICanvas/RewardPageCanvas/Reward0/myLifetimeDisplay: 7", rewards);
        Assert.Contains("Reward5/TriggerAmount: 10\nUICanvas/RewardPageCanvas/Reward5/myLifetimeDisplay: 1", rewards);
        // Reopened after more wins, the player's row shows the new total.
        PlayFabServerAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
        {
            PlayFabId = ids["rook"],
            Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = LeaderboardHandler.WinStatisticName, Value = 4 } }
        }, r => { }, e => Assert.Fail(e.ErrorMessage));
        board = Run("call NavbarHandler.OpenHomePage\ncall NavbarHandler.OpenLeaderboardPage\nwait 2\nshow LeaderboardHandler.PlayerLeaderboardEntry");
        Assert.Contains("PlayerLeaderboardEntry/RankText: 1\nUICanvas/LeaderboardPage/PlayerLeaderboardEntry/NameText: rook\nUICanvas/LeaderboardPage/PlayerLeaderboardEntry/DataText: 5\n", board);
    }

    [Fact]
    public void MenuPagesOpenAndRewardsAndAccountNeedALogin()
    {
        // Returns the target page's activeSelf and then the login page's, one per line.
        string open(string page, string canvas) => Run($"call NavbarHandler.Open{page}\nwait 0.1\nget NavbarHandler.{canvas}.activeSelf\nget NavbarHandler.LoginPage.activeSelf");
        Run("call ControlCenter.Logout\nwait 1");
        // Logged out, the reward and account pages send the player to login, while the store and
        // leaderboard open directly.
        Assert.Equal("False\nTrue\n", open("RewardPage", "RewardPageCanvas"));
        Assert.Equal("False\nTrue\n", open("AccountPage", "AccountPageCanvas"));
        Assert.Equal("True\nFalse\n", open("StorePage", "StorePage"));
        Assert.Equal("True\nFalse\n", open("LeaderboardPage", "LeaderboardPage"));
        Pilot("paged");
        Assert.Equal("True", Run("call NavbarHandler.OpenRewardPage\nget NavbarHandler.RewardPageCanvas.activeSelf").Trim());
        Assert.Equal("True", Run("call NavbarHandler.OpenAccountPage\nget NavbarHandler.AccountPageCanvas.activeSelf").Trim());
        Assert.Equal("True", Run("call NavbarHandler.OpenSettingsPage\nget NavbarHandler.SettingsPage.activeSelf").Trim());
        Assert.Equal("True", Run("call NavbarHandler.OpenHomePage\nget NavbarHandler.SignedInHomePage.activeSelf").Trim());
        // Leaving the reward page turns its tab off; going back opens it again.
        Assert.Equal("False\nTrue\n", Run("call NavbarHandler.OpenRewardPage\ncall NavbarHandler.OpenStorePage\nget NavbarHandler.RewardGlow.activeSelf\ncall NavbarHandler.OpenPreviousPage\nget NavbarHandler.RewardPageCanvas.activeSelf"));
    }

    [Fact]
    public void VsyncToggleTurnsVsyncOnAndOff()
    {
        // On is shown as a vSyncCount of 1 and off as 0.
        Assert.Equal("1\n0\n", Run(@"call NavbarHandler.OpenSettingsPage
            set SettingsMenu.VsyncToggle.isOn true
            get QualitySettings.vSyncCount
            set SettingsMenu.VsyncToggle.isOn false
            get QualitySettings.vSyncCount"));
    }

    [Fact]
    public void ReadingTheObjectOfAnUnknownPlayerAnswersWithAnError()
    {
        Pilot("reader");
        Dictionary<string, string> answer = null;
        // For an id the service does not know, the callback receives a dictionary that holds an
        // "error" key.
        ControlCenter.instance.ReadPlayerObjectUsingMasterAccountId("customization", result => answer = result, "0123456789ABCDEF");
        Run("wait 1");
        Assert.Contains("error", answer.Keys);
    }

    [Fact]
    public void SteamLoginWithoutSteamFailsEachTimeItIsTried()
    {
        SteamScript.instance.Login(null);
        SteamScript.instance.Login(null);
        // Each Login attempt logs its own failure, so two attempts give two lines.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Log.ToString(), @"SteamScript\.\d+\) Steam Manager did not initialize").Count);
    }

    [Fact]
    public void AdminChordWorksOnlyForTheAdminGroup()
    {
        string chord(string name)
        {
            LogIn(name);
            // Holds Ctrl and Alt, then taps X, with a short wait between key changes so each frame
            // sees them.
            Run("key LeftCtrl down\nkey LeftAlt down\nwait 0.1\nkey X down\nwait 0.1\nkey X up\nkey LeftCtrl up\nkey LeftAlt up\nwait 0.1");
            return Run("get PersistentData.IsPlayerAdmin").Trim();
        }
        Pilot("player");
        Pilot("boss");
        Assert.StartsWith("error", Run("set PersistentData.IsPlayerAdmin true")); // on no screen
        Assert.Equal("False", chord("player"));
        Assert.DoesNotContain("X debug pressed", Log.ToString());
        // Puts the second account into the group that the admin check reads.
        PlayFabStandIn.AddToGroup("boss", "ACD4708CFD8D6A38");
        // Logs out so the next login reads the new group membership.
        Run("call ControlCenter.Logout\nwait 1");
        Assert.Equal("True", chord("boss"));
        Assert.Contains("X debug pressed", Log.ToString());
        // The admin action logs the data folder path.
        Assert.Contains("Application.persistentDataPath: " + PlayFabStandIn.DataFolder, Log.ToString());
    }

    [Fact]
    public void LogUploadChordInAMatchWorksOnlyForAnAdmin()
    {
        Pilot("player");
        Pilot("boss");
        PlayFabStandIn.AddToGroup("boss", "ACD4708CFD8D6A38");
        // A listening socket on a free port gives the join something to connect to.
        System.Net.Sockets.TcpListener server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        server.Start();
        int port = ((System.Net.IPEndPoint)server.LocalEndpoint).Port;
        void upload(string name)
        {
            Run("call ControlCenter.Logout\nwait 1");
            LogIn(name);
            Matchmaker.ForceServerSelectedTrue = true;
            Run($"call UIHandler.SubmitServerIP 127.0.0.1\ncall UIHandler.SubmitServerPort {port}\ncall UIHandler.JoinGameNow\nwait 1");
            Assert.NotEqual("null", Run("get GameController.instance").Trim());
            // Ctrl+Alt+L inside the match asks for a log upload, which only an admin's request
            // should start.
            Run("key LeftCtrl down\nkey LeftAlt down\nwait 0.1\nkey L down\nwait 0.1\nkey L up\nkey LeftCtrl up\nkey LeftAlt up\nwait 0.1");
            // Returns to the menu so the next account joins from the same place.
            UIHandler.ReturnToMenu();
            Run("wait 1");
        }
        upload("player");
        Assert.DoesNotContain("Send log requested", Log.ToString());
        upload("boss");
        server.Stop();
        Assert.Contains("Logs being sent to server", Log.ToString());
        Assert.Contains("Setting up log email", Log.ToString());
        Assert.Contains("Logs sent to server", Log.ToString());
    }
}

// Settings saved by one run of the Player program are back at its next start (two processes, one data folder).
public class SettingsNextStartTests : IDisposable
{
    /// <summary>
    /// A fresh folder per test instance, so the two runs in a test share data only with each other.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Deletes the folder recursively, including the script and saved settings.
        Directory.Delete(folder, true);
    }

    string Player(string script)
    {
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "script.txt");
        // Each run waits for startup, opens settings, runs the given lines, prints the settings
        // page and quits.
        File.WriteAllText(file, "wait 3\ncall NavbarHandler.OpenSettingsPage\n" + script + "\nshow SettingsMenu\nquit\n");
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--data", folder, file })
        {
            start.ArgumentList.Add(arg);
        }
        using Process player = Process.Start(start);
        // Reads all output before waiting, so a full output pipe cannot block the program from
        // exiting.
        string output = player.StandardOutput.ReadToEnd();
        // A run that has not exited within 60 seconds fails the test.
        Assert.True(player.WaitForExit(60000));
        return output;
    }

    [Fact]
    public void QualityAaGlowVolumeSensitivitySchemeAndFullScreenAreBackAtTheNextStart()
    {
        // The first run only sets values; the second run only reads them, so anything it shows was
        // loaded at start.
        string first = Player(@"set SettingsMenu.QualityDropdown.value 2
            set SettingsMenu.AADropdown.value 3
            set SettingsMenu.GlowToggle.isOn true
            set SettingsMenu.MasterVolumeSlider.value 0.25
            set SettingsMenu.ShipSensitivitySlider.value 0.75
            set SettingsMenu.ControlSchemeDropdown.value 0
            set SettingsMenu.FullScreeenToggle.isOn false");
        Assert.Contains("FullScreeenToggle: [ ]", first);
        string next = Player("get QualitySettings.level\nget Screen.fullScreen");
        // Dropdown value 2 appears as Medium and as QualitySettings.level 2, and full screen stays
        // off.
        foreach (string shown in new[] { "QualityDropdown: <Medium>", "AADropdown: <8x>", "GlowToggle: [x]", "MasterVolumeSlider: <0.25>",
            "ShipSensitivitySlider: <0.75>", "ControlSchemeDropdown: <Default>", "FullScreeenToggle: [ ]", "QualitySettings.level\n2\n> get Screen.fullScreen\nFalse\n" })
        {
            Assert.Contains(shown, next);
        }
    }
}
