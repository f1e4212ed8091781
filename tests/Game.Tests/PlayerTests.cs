/*
 * Starts the program once per test class through PlayerFixture and drives it with text command
 * lines (call, set, get, show, wait), checking what they print. Test parallelization is disabled
 * for the assembly because all tests share the one engine and program state. Accounts made in one
 * test stay for the next, so each test uses its own names.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts;
using PlayFab;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The start, as the Player program runs it: its scenes, its loop and its commands, once per test run.
public class PlayerFixture
{
    public PlayerFixture()
    {
        EngineHost.Reset();
        PlayFabStandIn.Reset();
        Commands.RealTime = false;
        // A new folder named with a fresh Guid, so each run starts with no accounts.
        string data = Path.Combine(Path.GetTempPath(), "player-tests-" + Guid.NewGuid().ToString("N"));
        Program.Start(data, null, "127.0.0.1", 8888);
        // Runs the program loop for 5 before any test, giving startup time to load the menu.
        Commands.Run(5f);
    }
}

public class PlayerTests : IClassFixture<PlayerFixture>
{
    /// <summary>
    /// Taking the fixture in the constructor makes xUnit share one program start across the class.
    /// </summary>
    readonly PlayerFixture fixture;

    public PlayerTests(PlayerFixture fixture)
    {
        this.fixture = fixture;
    }

    // Runs command lines one frame apart, as the program does, and returns what they print.
    static string Run(string script)
    {
        // Verbatim scripts are indented, so each line is trimmed; the outputs are joined in order,
        // with one loop run after each line.
        return string.Concat(script.Split('\n').Select(line =>
        {
            string output = Commands.Execute(line.Trim());
            Commands.Run(0f);
            return output;
        }));
    }

    static string SignUp(string name, string email, string password)
    {
        // Logs out first so sign-up works from any state; the returned text ends with the sign-up
        // error field.
        return Run($@"call ControlCenter.Logout
            wait 1
            call NavbarHandler.OpenLoginPage
            call NavbarHandler.OpenSignupPage
            set AccountPage.SignupUsernameField.text {name}
            call AccountPage.ValidateUsername
            set AccountPage.SignupEmailField.text {email}
            call AccountPage.ValidateEmail
            set AccountPage.SignupPasswordField.text {password}
            set AccountPage.SignupConfirmPasswordField.text {password}
            call AccountPage.ValidatePasswords
            show NavbarHandler.SignupPage
            call AccountPage.Signup
            wait 2
            get AccountPage.SignupErrorMessageField.text");
    }

    static string LogIn(string name, string password)
    {
        // Waits 4 for the login result, then shows the navbar button where the logged-in name
        // appears.
        return Run($@"call NavbarHandler.OpenLoginPage
            set AccountPage.LoginUsernameField.text {name}
            set AccountPage.LoginPasswordField.text {password}
            call AccountPage.Login
            wait 4
            get AccountPage.LoginErrorMessageField.text
            show NavbarLoginButton");
    }

    [Fact]
    public void StartUpLoadsTitleDataCatalogAndBuildAndOpensTheMenu()
    {
        Assert.Equal("True", Run("get GameController.GameParametersSetup").Trim());
        Assert.NotEqual("null", Run("get ControlCenter.ServerBuildId").Trim());
        Assert.Equal("False", Run("get ControlCenter.CanvaStartupErrors.gameObject.activeSelf").Trim());
    }

    [Fact]
    public void SignUpRefusesATakenName()
    {
        // The first sign-up and login must succeed before the same name is tried again with
        // another email.
        Assert.Contains("Login done", SignUp("taken1", "taken1@example.com", "secret1") + LogIn("taken1", "secret1"));
        Assert.Contains("Sign Up Error", SignUp("taken1", "other@example.com", "secret1"));
    }

    [Fact]
    public void LogInByNameOrEmailRefusesWrongPasswordAndSignsOut()
    {
        SignUp("pilot2", "pilot2@example.com", "secret2");
        Assert.Contains("Login Error", LogIn("pilot2", "wrongpass"));
        Assert.Contains("NavbarLogin/AccountButton/UsernameText: pilot2", LogIn("pilot2", "secret2"));
        string account = Run("call NavbarHandler.OpenAccountPage\nshow NavbarHandler.AccountPageCanvas");
        Assert.Contains("CurrentUsernameText: pilot2\n", account);
        Assert.Contains("CurrentEmailText: pilot2@example.com\n", account);
        // The password is shown masked, never as the stored text.
        Assert.Contains("CurrentPasswordText: *******\n", account);
        Run("call ControlCenter.Logout\nwait 1");
        Assert.Equal("False", Run("get ControlCenter.IsPlayerLoggedIn").Trim());
        // Logs in with the email instead of the name.
        LogIn("pilot2@example.com", "secret2");
        Assert.Equal("True", Run("get ControlCenter.IsPlayerLoggedIn").Trim());
        // The username resolved from the email fills both the player name and the login field.
        Assert.Equal("pilot2\npilot2\n", Run("get AccountPage.PlayerUsername\nget AccountPage.LoginUsernameField.text"));
    }

    [Fact]
    public void LoadoutIsSavedToTheProfileAndBackAtTheNextLogin()
    {
        SignUp("pilot3", "pilot3@example.com", "secret3");
        LogIn("pilot3", "secret3");
        Run(@"call UIHandler.SelectShip ShipStarter
            call UIHandler.SelectSkin Red
            call UIHandler.SelectThrust ThrusterMagma
            call UIHandler.SelectIon IonColorRed
            call UIHandler.SelectExplosion ExplosionHalo
            call UIHandler.SelectBullet BulletToxic
            wait 2
            call ControlCenter.Logout
            wait 1");
        // Resets the loadout to a copy of the guest template, so the values checked after login
        // can only come from the profile.
        PersistentData.PlayerTemplate = new ShipTemplate(PersistentData.GuestTemplate);
        LogIn("pilot3", "secret3");
        ShipTemplate t = PersistentData.PlayerTemplate;
        Assert.Equal(("ShipStarter", "Red", "ThrusterMagma", "IonColorRed", "ExplosionHalo", "BulletToxic"),
            (t.ShipTypeKey, t.ShipSkinKey, t.ShipThrusterKey, t.ShipIonTrailKey, t.ShipExplosionKey, t.ShipBulletKey));
    }
}
