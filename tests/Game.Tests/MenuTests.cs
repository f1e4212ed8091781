using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 5: the account forms through AccountPage, AccountHandler and ControlCenter as the menu scene joins them, over
// the PlayFab stand-in (PlayerTests covers sign-up and log-in results and the loadout; MatchTests the server address).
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
    public void EmailLogin_PutsTheAccountsUsernameOnThePage()
    {
        Assert.Equal("", Signup("pilotone", "pilot@example.com", "secret-1"));
        Assert.Equal("", Login("pilot@example.com", "secret-1"));
        Assert.Equal("pilotone", page.PlayerUsername);
        Assert.Equal("pilotone", page.LoginUsernameField.text);
    }
}
