using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 5: the menu's account forms, loadout and server address, through AccountPage, AccountHandler, ControlCenter
// and UIHandler as the menu scene joins them, over the PlayFab stand-in.
public class MenuTests : SceneTest
{
    readonly AccountPage page;

    public MenuTests()
    {
        page = AccountPage.instance;
    }

    string Signup(string name, string email, string password)
    {
        NavbarHandler.instance.OpenSignupPage();
        Type(page.SignupUsernameField, name);
        Type(page.SignupEmailField, email);
        Type(page.SignupPasswordField, password);
        Type(page.SignupConfirmPasswordField, password);
        page.Signup();
        RunUntil(() => ControlCenter.instance.GetSignUpResult() != null);
        EngineHost.Step(1f / 60f);
        return ControlCenter.instance.GetSignUpResult();
    }

    string Login(string nameOrEmail, string password)
    {
        NavbarHandler.instance.OpenLoginPage();
        Type(page.LoginUsernameField, nameOrEmail);
        Type(page.LoginPasswordField, password);
        page.Login();
        RunUntil(() => ControlCenter.instance.GetLoginResult() != null);
        EngineHost.Step(1f / 60f);
        return ControlCenter.instance.GetLoginResult();
    }

    // Login is done when the menu shows the signed-in home page.
    void SignedIn()
    {
        RunUntil(() => NavbarHandler.instance.HomePage == NavbarHandler.instance.SignedInHomePage);
    }

    [Fact]
    public void SignupForm_AppliesInputValidatorRules()
    {
        bool signupEnabled() { EngineHost.Step(1f / 60f); return page.SignupButtonGameObject.GetComponent<Button>().interactable; }
        NavbarHandler.instance.OpenSignupPage();

        Type(page.SignupUsernameField, "pi lot!");
        Assert.Equal("pilot", page.SignupUsernameField.text);
        Type(page.SignupUsernameField, "pilot.x");
        page.ValidateUsername();
        Assert.Contains("only contain letters", page.SignupErrorMessageField.text);
        Type(page.SignupUsernameField, "p");
        page.ValidateUsername();
        Assert.Contains("too short", page.SignupErrorMessageField.text);
        Type(page.SignupUsernameField, "pilot-7_x");
        page.ValidateUsername();
        Assert.Equal("", page.SignupErrorMessageField.text);

        Type(page.SignupEmailField, "pilot@example");
        page.ValidateEmail();
        Assert.Contains("Invalid Email", page.SignupErrorMessageField.text);
        Type(page.SignupEmailField, "pilot@example.com");
        page.ValidateEmail();

        Type(page.SignupPasswordField, "pass word#1");
        Assert.Equal("password#1", page.SignupPasswordField.text);
        Type(page.SignupConfirmPasswordField, "password#1");
        page.ValidatePasswords();
        Assert.Contains("Only special characters", page.SignupErrorMessageField.text);
        Assert.False(signupEnabled());
        Type(page.SignupPasswordField, "pass1");
        Type(page.SignupConfirmPasswordField, "pass1");
        page.ValidatePasswords();
        Assert.Contains("between 6 and 100", page.SignupErrorMessageField.text);
        Type(page.SignupConfirmPasswordField, "pass12");
        page.ValidatePasswords();
        Assert.Contains("must match", page.SignupErrorMessageField.text);
        Type(page.SignupPasswordField, "pass(1)-_.!");
        Type(page.SignupConfirmPasswordField, "pass(1)-_.!");
        page.ValidatePasswords();
        Assert.Equal("", page.SignupErrorMessageField.text);
        Assert.True(signupEnabled());
    }

    [Fact]
    public void Signup_ThenLoginByUsernameAndByEmail()
    {
        Assert.Equal("", Signup("pilotone", "pilot@example.com", "secret-1"));
        Assert.Contains("Signup Successful", page.SignupErrorMessageField.text);

        Assert.Equal("", Login("pilotone", "secret-1"));
        Assert.Equal("pilotone", page.PlayerUsername);
        SignedIn();

        ControlCenter.instance.Logout();
        Assert.Equal("", Login("pilot@example.com", "secret-1"));
        Assert.Equal("pilotone", page.PlayerUsername);
        Assert.Equal("pilotone", page.LoginUsernameField.text);
    }

    [Fact]
    public void SignupAndLogin_ReportTheBackendsErrors()
    {
        Assert.Equal("", Signup("pilotone", "pilot@example.com", "secret-1"));
        Assert.NotEqual("", Signup("pilotone", "other@example.com", "secret-1"));
        Assert.StartsWith("Sign Up Error", page.SignupErrorMessageField.text);

        Assert.NotEqual("", Login("pilotone", "wrong-pass"));
        Assert.StartsWith("Login Error", page.LoginErrorMessageField.text);
        Assert.NotEqual("", Login("nobody@example.com", "secret-1"));
        Assert.StartsWith("Login Error", page.LoginErrorMessageField.text);
    }

    [Fact]
    public void Loadout_SavedToProfile_ReadBackAtNextLogin()
    {
        Signup("pilotone", "pilot@example.com", "secret-1");
        Login("pilotone", "secret-1");
        SignedIn();
        UIHandler.instance.SelectShip("ShipStarter");
        UIHandler.instance.SelectSkin("Red");
        UIHandler.instance.SelectIon("IonColorYellow");
        EngineHost.Run(2);

        ControlCenter.instance.Logout();
        Assert.NotEqual("IonColorYellow", PersistentData.PlayerTemplate.ShipIonTrailKey);
        Login("pilotone", "secret-1");
        SignedIn();
        Assert.Equal("ShipStarter", PersistentData.PlayerTemplate.ShipTypeKey);
        Assert.Equal("Red", PersistentData.PlayerTemplate.ShipSkinKey);
        Assert.Equal("IonColorYellow", PersistentData.PlayerTemplate.ShipIonTrailKey);
    }
}
