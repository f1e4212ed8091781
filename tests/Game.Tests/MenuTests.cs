/*
 * Checks the menu scene's sign-up form as booted by SceneTest: text goes into a field, one frame
 * runs, then the page's validator is called and its error text and the sign-up button are checked.
 * Typed text is filtered as it goes in, and the validator calls apply the remaining rules. A
 * second test checks the starting colour of FlashingText.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 5: the sign-up form's rules through AccountPage and InputValidator as the menu scene joins them (PlayerTests
// covers sign-up and log-in results and the loadout).
public class MenuTests : SceneTest
{
    readonly AccountPage page;

    public MenuTests()
    {
        page = AccountPage.instance;
    }

    [Fact]
    public void SignupForm_AppliesInputValidatorRules()
    {
        // Steps one frame before reading the button, so that any per-frame update of its
        // interactable state has run first.
        bool signupEnabled() { EngineHost.Step(1f / 60f); return page.SignupButtonGameObject.GetComponent<Button>().interactable; }
        // Opens the sign-up page through the navbar, as a user would, before any field is typed
        // into.
        NavbarHandler.instance.OpenSignupPage();

        // The field drops the space and the "!" on input, so "pi lot!" arrives as "pilot" without
        // any validator call.
        Type(page.SignupUsernameField, "pi lot!");
        Assert.Equal("pilot", page.SignupUsernameField.text);
        // The dot is kept by the field and is rejected only when ValidateUsername runs.
        Type(page.SignupUsernameField, "pilot.x");
        page.ValidateUsername();
        Assert.Contains("only contain letters", page.SignupErrorMessageField.text);
        Type(page.SignupUsernameField, "p");
        page.ValidateUsername();
        Assert.Contains("too short", page.SignupErrorMessageField.text);
        // Hyphen, underscore and digits are accepted, so the error text is cleared.
        Type(page.SignupUsernameField, "pilot-7_x");
        page.ValidateUsername();
        Assert.Equal("", page.SignupErrorMessageField.text);

        Type(page.SignupEmailField, "pilot@example");
        page.ValidateEmail();
        Assert.Contains("Invalid Email", page.SignupErrorMessageField.text);
        Type(page.SignupEmailField, "pilot@example.com");
        // There is no assertion here; the valid email stays in place for the final check of the
        // button.
        page.ValidateEmail();

        // The space is filtered out on input but "#" is kept, and ValidatePasswords then rejects
        // it.
        Type(page.SignupPasswordField, "pass word#1");
        Assert.Equal("password#1", page.SignupPasswordField.text);
        Type(page.SignupConfirmPasswordField, "password#1");
        page.ValidatePasswords();
        Assert.Contains("Only special characters", page.SignupErrorMessageField.text);
        Assert.False(signupEnabled());
        // "pass1" has five characters, one below the six the rule needs.
        Type(page.SignupPasswordField, "pass1");
        Type(page.SignupConfirmPasswordField, "pass1");
        page.ValidatePasswords();
        Assert.Contains("between 6 and 100", page.SignupErrorMessageField.text);
        // The confirmation "pass12" now differs from "pass1", so the mismatch is reported.
        Type(page.SignupConfirmPasswordField, "pass12");
        page.ValidatePasswords();
        Assert.Contains("must match", page.SignupErrorMessageField.text);
        // Parentheses, hyphen, underscore, dot and "!" all pass as special characters.
        Type(page.SignupPasswordField, "pass(1)-_.!");
        Type(page.SignupConfirmPasswordField, "pass(1)-_.!");
        page.ValidatePasswords();
        Assert.Equal("", page.SignupErrorMessageField.text);
        Assert.True(signupEnabled());
    }

    [Fact]
    public void FlashingText_WithNoColoursSetFlashesFromRedToMagenta()
    {
        GameObject label = new GameObject("FlashingLabel");
        // The Text is added before FlashingText and no colours are set on it, so the component
        // runs on its defaults.
        Text text = label.AddComponent<Text>();
        label.AddComponent<FlashingText>();
        EngineHost.Step(0.1f);
        // After 0.1 s red is full and green is zero while blue has already risen, so the colour is
        // moving from red toward magenta.
        Assert.Equal((1f, 0f), (text.color.r, text.color.g));
        Assert.True(text.color.b > 0);
    }
}
