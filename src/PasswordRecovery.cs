/*
 * Drives the password recovery form. It resets the title, description and email field, and checks
 * the typed address with AccountPage.IsEmail before asking ControlCenter to send a recovery email.
 * EmailSuccess and EmailFailure set the texts for each outcome.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class PasswordRecovery : MonoBehaviour
{
    public TMP_InputField EmailInput;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescriptionText;
    /// <summary>
    /// Holds whether the email field was focused on the previous frame; Update reads it before
    /// refreshing it.
    /// </summary>
    private bool AllowEnter = false;

    public static PasswordRecovery instance;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
  
    }

    /// <summary>
    /// Enter submits only if the field was focused on an earlier frame, since pressing Enter can
    /// unfocus the field in the same frame. It submits through DoRecovery and its IsEmail check.
    /// </summary>
    void Update()
    {
        if (AllowEnter && EmailInput.text != "" && Keyboard.current?.enterKey.wasPressedThisFrame == true)
        {
            DoRecovery();
            // Clearing the flag blocks a second submit on the next frame; after that, it is
            // recomputed from the field's focus.
            AllowEnter = false;
        } 
        else
        {
            AllowEnter = EmailInput.isFocused;
        }
    }
    public void ResetRecoveryPage()
    {
        TitleText.SetText("Reset your password?");
        DescriptionText.SetText("Input your account's email and we'll send you a link to reset it:");
        EmailInput.text = "";
        // The field is emptied first, so ReturnPlaceholderText finds empty text and restores the
        // placeholder; the input needs a PlaceholderTextHandler among its children.
        EmailInput.GetComponentInChildren<PlaceholderTextHandler>().ReturnPlaceholderText();
    }

    public void DoRecovery()
    {
        if (!AccountPage.IsEmail(EmailInput.text))
        {
            // An invalid address only changes the texts, and no request is sent.
            TitleText.SetText("Email Invalid");
            DescriptionText.SetText("Please type in a valid email address");
        }
        else
        {
            ControlCenter.instance.RecoverPassword(EmailInput.text);
        }
    }

    public void EmailSuccess()
    {
        TitleText.SetText("Got it!");
        DescriptionText.SetText("Check your email for the link.");
    }

    public void EmailFailure()
    {
        TitleText.SetText("Failure...");
        DescriptionText.SetText("We couldn't send an email; maybe try a different address?");
    }
}
