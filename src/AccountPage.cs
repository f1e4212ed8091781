using Assets.Scripts;
using PlayFab;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// For login and account page.
/// </summary>
public class AccountPage : MonoBehaviour
{
    //editor assignments
    [Header("Login fields")]
    public TMP_InputField LoginUsernameField;
    public TMP_InputField LoginPasswordField;
    public TMP_Text LoginErrorMessageField;

    [Space(10)]
    [Header("Signup fields")]
    public TMP_InputField SignupUsernameField;
    public TMP_InputField SignupEmailField;
    public TMP_InputField SignupPasswordField;
    public TMP_InputField SignupConfirmPasswordField;
    public TMP_Text SignupErrorMessageField;

    public TMP_Text ChangeInfoErrorMessage;

    [Header("Account Page info fields")]
    public TMP_InputField ChangeEmailPassword;
    public TMP_InputField ChangeEmailNewEmail;

    public TMP_Text CurrentEmailText;
    public TMP_Text CurrentPasswordText;
    public TMP_Text CurrentUsernameText;

    public Text TitleBarText;

    //editor assignments For LoginCanvas
    [Header("LoginCanvas GameObjects")]
    public GameObject SignupButtonGameObject;
    public GameObject LoginButtonGameObject;
    public GameObject CancelButtonGameObject;
    private const string SignupErrorHeader = "\nField Error\n\n";

    //private references to UI elements
    private Button SignupButton;
    private Button LoginButton;

    //flags to indicate various states of accounthandler and tasks
    private bool SignupInProgress;
    private bool LoginInProgress;
    private bool LoadCustomizationStarted;

    //flags indicating whether fields are valid or not
    private bool EmailValidated;
    private bool PasswordsValidated;
    private bool UsernameValidated;

    private GameObject NavbarLogin;

    [HideInInspector] public string PlayerUsername;

    //method to switch login button based on field states
    private bool SignupButtonActive
    {
        // Buttons start non-interactable; the setters only change interactable, so a button can be
        // enabled yet still hidden by SetActiveLogin.
        get { return SignupButton.interactable; }
        set { SignupButton.interactable = value; }
    }
    private bool LoginButtonActive
    {
        get { return LoginButton.interactable; }
        set { LoginButton.interactable = value; }
    }

    private GameObject InputValidator;
    private AudioSource AccountPageAudio;
    private bool FieldsInvalid = false;

    /// <summary>
    /// Fields whose TextMeshPro text is tinted this colour are cleared back to StandardInputColor
    /// on the next edit, but only while FieldsInvalid is set.
    /// </summary>
    private Color InvalidInputColor;
    private Color StandardInputColor;
    [Header("Exposed for Debug")]
    public PlayFabErrorCode CurrentError;

    public static AccountPage instance;

    public string TestForRecovery;

    private bool allowLoginEnter = false;
    private bool allowSignupEnter = false;
    private bool allowChangeEmailEnter = false;

    public GameObject AccountNotFoundText;

    public int passwordLength;

    public void Awake()
    {
        LogHandler.Log("AccountPage awake");
        // Other scripts reach this page through the static instance, so only the most recently
        // awakened AccountPage is the one they see.
        instance = this;
        //initialize method locals
        SignupErrorMessageField.text = string.Empty;
        LoginErrorMessageField.text = string.Empty;
        ChangeInfoErrorMessage.text = string.Empty;
        // Button components must be fetched here before the properties below are set, because
        // those properties write through to them.
        SignupButton = SignupButtonGameObject.GetComponent<Button>();
        LoginButton = LoginButtonGameObject.GetComponent<Button>();

        //initialize flags
        SignupButtonActive = false;
        LoginButtonActive = false;
        SignupInProgress = false;
        LoginInProgress = false;
        LoadCustomizationStarted = false;
        EmailValidated = false;
        PasswordsValidated = false;
        UsernameValidated = false;

        //cache some gameobjects that will never be destroyed
        NavbarLogin = GameObject.Find("NavbarLogin");
        InputValidator = GameObject.Find("InputValidator");
        AccountPageAudio = gameObject.GetComponent<AudioSource>();

        //initialize colors
        InvalidInputColor = new Color32(245, 178, 92, 255);
        StandardInputColor = new Color32(139, 139, 139, 255);

    }

    //Validate username and email, if these were PlayerPrefed then they should already be valid
    // But i put this here in case they were not somehow.
    public void Start()
    {
        LogHandler.Log("AccountPage Start");

        //auto validate email and username if preset
        if (PlayerPrefs.GetString("Email") != string.Empty)
        {
            SignupEmailField.text = PlayerPrefs.GetString("Email");
            ValidateEmail();
        }

        //auto validate username if preset
        string Name = PlayerPrefs.GetString("UserName");
        // The stored name fills both forms before the listeners below are added, so this prefill
        // does not run the change handlers.
        LoginUsernameField.text = Name;
        SignupUsernameField.text = Name;

        if (Name != string.Empty)
        {
            ValidateUsername();
        }

        //add listeners to input fields to validate input
        LoginUsernameField.onValueChanged.AddListener((a) => { InputFieldChanged(LoginUsernameField.GetComponent<TMP_InputField>().text, LoginUsernameField); });
        LoginPasswordField.onValueChanged.AddListener((a) => { PasswordFieldChanged(LoginPasswordField.GetComponent<TMP_InputField>().text, LoginPasswordField); });

        SignupUsernameField.onValueChanged.AddListener((a) => { InputFieldChanged(SignupUsernameField.GetComponent<TMP_InputField>().text, SignupUsernameField); });
        SignupPasswordField.onValueChanged.AddListener((a) => { PasswordFieldChanged(SignupPasswordField.GetComponent<TMP_InputField>().text, SignupPasswordField); });
        SignupConfirmPasswordField.onValueChanged.AddListener((a) => { PasswordFieldChanged(SignupConfirmPasswordField.GetComponent<TMP_InputField>().text, SignupConfirmPasswordField); });

        ChangeEmailNewEmail.onValueChanged.AddListener((a) => { InputFieldChanged(ChangeEmailNewEmail.GetComponent<TMP_InputField>().text, ChangeEmailNewEmail); });
        ChangeEmailPassword.onValueChanged.AddListener((a) => { PasswordFieldChanged(ChangeEmailPassword.GetComponent<TMP_InputField>().text, ChangeEmailPassword); });
    }

    public void Update()
    {
        //toggle account page buttons
        SetActiveLogin(!LoginInProgress);
        // Compared first so the title text is only written when the stored username has changed.
        if (TitleBarText.text != "My Account: " + PlayerPrefs.GetString("UserName"))
        {
            TitleBarText.text = "My Account: " + PlayerPrefs.GetString("UserName");
        }
        CurrentUsernameText.text = PlayerPrefs.GetString("UserName");
        CurrentEmailText.text = PlayerPrefs.GetString("Email");
        CurrentPasswordText.text = new string('*', passwordLength);

        //check if account handler has completed any callbacks
        CheckSignup();
        CheckLogin();

        //if loginform is active and both fixelds have values and enter pressed, attempt to log in
        if (allowLoginEnter && LoginUsernameField.text != "" && LoginPasswordField.text != "")
        {
            // enter is to submit
            if (Keyboard.current?.enterKey.wasPressedThisFrame == true)
            {
                Login();
                allowLoginEnter = false; //don't allow input again until a new action is needed
            }
        }
        else
        {
            allowLoginEnter = LoginUsernameField.isFocused || LoginPasswordField.isFocused; //only allow input if changing entry
        }

        //if signup form is active and all fields have values and enter pressed, attempt to sign up
        if (allowSignupEnter && SignupEmailField.text != "" && SignupUsernameField.text != "" && SignupPasswordField.text != "" && SignupConfirmPasswordField.text != "")
        {
            // enter is to submit
            if (Keyboard.current?.enterKey.wasPressedThisFrame == true)
            {
                Signup();
                allowSignupEnter = false; //don't allow input again until a new action is needed
            }
        }
        else
        {
            allowSignupEnter = SignupEmailField.isFocused || SignupUsernameField.isFocused || SignupPasswordField.isFocused || SignupConfirmPasswordField.isFocused; //only allow input if changing entry
        }

        if (allowChangeEmailEnter && ChangeEmailNewEmail.text != "" && ChangeEmailPassword.text != "" )
        {
            // enter is to submit
            if (Keyboard.current?.enterKey.wasPressedThisFrame == true)
            {
                UpdateEmail();
                allowChangeEmailEnter = false; //don't allow input again until a new action is needed
            }
        }
        else
        {
            allowChangeEmailEnter = ChangeEmailNewEmail.isFocused || ChangeEmailPassword.isFocused; //only allow input if changing entry
        }
    }

    /// <summary>
    /// Set Login and Signup objects active or inactive.
    /// </summary>
    /// <param name="active"></param>
    void SetActiveLogin(bool active)
    {
        SignupButtonGameObject.SetActive(active);
        LoginButtonGameObject.SetActive(active);
        CancelButtonGameObject.SetActive(active);
        LoginUsernameField.interactable = active;
        LoginPasswordField.interactable = active;
    }

    /// <summary>
    /// Check if AccountHandler has a valid signup status.  If so, log to account page.
    /// </summary>
    public void CheckSignup()
    {
        string Result = ControlCenter.instance.GetSignUpResult();
        // The result is only acted on while this page started a signup, so a stale result from an
        // earlier attempt is ignored.
        if (SignupInProgress && Result != null)
        {
            SignupInProgress = false;

            if (Result == string.Empty)
            {
                SignupErrorMessageField.text = "\n\n\nSignup Successful"; //show signup successful
                // On Steam, a successful signup is followed straight away by a login with the same
                // fields.
                if (SteamManager.Initialized)
                {
                    LogHandler.LogWarning("Signup finished start a login for steam");
                    Login();
                }
            }
            else
            {
                SignupErrorMessageField.text = "Sign Up Error\n\n" + Result;

                AccountPageAudio.clip = SoundsLibrary.Instance.RaspberrySound;
                AccountPageAudio.Play();

                LogHandler.LogWarning($"CheckSignup Err {CurrentError}");

                // CurrentError is exposed for debugging and is not set in this class, so the field
                // highlighted depends on whatever last wrote it.
                if (CurrentError == PlayFabErrorCode.EmailAddressNotAvailable || CurrentError == PlayFabErrorCode.InvalidEmailAddress)
                {
                    SignupEmailField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                }
                else if (CurrentError == PlayFabErrorCode.InvalidUsername || CurrentError == PlayFabErrorCode.UsernameNotAvailable || CurrentError == PlayFabErrorCode.NameNotAvailable)
                {
                    SignupUsernameField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                }
                else if (CurrentError == PlayFabErrorCode.InvalidPassword)
                {
                    SignupPasswordField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                    SignupConfirmPasswordField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                }
                FieldsInvalid = true;
            }
        }

        //if error mesg logged or both logins boxes empty, disable login button
        SignupButtonActive = EmailValidated && PasswordsValidated && UsernameValidated;
    }

    /// <summary>
    /// Check if AccountHandler has a valid login status.  If so, log to account page.
    /// </summary>
    public void CheckLogin()
    {
        string Result = ControlCenter.instance.GetLoginResult();
        if (LoginInProgress && Result != null)
        {
            if (Result == string.Empty)
            {
                LoginErrorMessageField.text = "\n\n\nLogin done. Loading customizations"; //show login successful
                AnimatedCursor.instance.ActivateAnimatedCursor(false);

                // Customization loading is started once per login; this branch runs every frame
                // until stats and customizations are both ready.
                if (!LoadCustomizationStarted)
                {
                    LogHandler.Log("CheckLogin LoadCustomizationStarted started");
                    LoadCustomizationStarted = true;
                    ControlCenter.instance.LoadCustomizationForClient();
                }

                //cache the statistics
                if (!RewardsHandler.GetStatsInProgress && !RewardsHandler.LifetimeStatsValid)
                {
                    LogHandler.LogWarning("CheckLogin RequestCurrentStats started");
                    RewardsHandler.RequestCurrentStats();
                }

                //go to home screen and toggle go online/offline button
                if (LoadCustomizationStarted && RewardsHandler.LifetimeStatsValid && !ControlCenter.LoadCustomizationsInProgress)
                {
                    LogHandler.Log("CheckLogin Load Customization and get lifetime stats finished. Marking ONline. Open home screen.");
                    LoginInProgress = false;
                    LoadCustomizationStarted = false;
                    PersistentData.MyPlayerName = PlayerUsername;

                    // Status is saved only when it changes, to avoid saving customization again on
                    // every login.
                    if (PersistentData.ThePlayerStatus != PersistentData.PlayerStatus.Online)
                    {
                        LogHandler.LogWarning("Marking player as online");
                        PersistentData.ThePlayerStatus = PersistentData.PlayerStatus.Online;
                        ControlCenter.instance.SaveCustomizationForClient();
                    }

                    NavbarHandler.instance.HomePage = NavbarHandler.instance.SignedInHomePage;
                    NavbarHandler.instance.OpenHomePage();

                    NavbarLogin.GetComponent<NavbarLoginButton>().HandleLogin(PlayerUsername);
                }
            }
            else
            {
                //signal us as done and cancel customization loads in progress
                LoginInProgress = false;
                LoadCustomizationStarted = false;
                AnimatedCursor.instance.ActivateAnimatedCursor(false);

                if (SteamManager.Initialized)
                {
                    // On Steam there is no visible login form, so the error goes to the menu error
                    // panel and the method returns before the form is coloured.
                    ControlCenter.LoginResult = PersistentData.ErrorMessageForMenu = Result;
                    UIHandler.instance.ActivateMenuError();
                    LogHandler.LogWarning("Steam login failed. Reverting to home");
                    NavbarHandler.instance.OpenHomePage();
                    return;
                }
                else
                {
                    LoginErrorMessageField.text = "Login Error\n\n" + Result;
                    AccountPageAudio.clip = SoundsLibrary.Instance.RaspberrySound;
                    AccountPageAudio.Play();
                    // This exact server text picks out an unknown account; any other error marks
                    // both fields, since either could be wrong.
                    if (Result == "/Client/LoginWithPlayFab: User not found")
                    {
                        LoginUsernameField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                        AccountNotFoundText.SetActive(true);
                    }
                    else
                    {
                        LoginUsernameField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                        LoginPasswordField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                    }


                    FieldsInvalid = true;
                }
            }
        }

        //if error mesg logged or both logins boxes empty, disable login button
        LoginButtonActive = (LoginUsernameField.text != string.Empty) && (LoginPasswordField.text != string.Empty);

        if (!string.IsNullOrEmpty(LoginUsernameField.text))
        {
            // Whatever is typed is kept as the stored username, which also drives the title bar
            // each frame.
            PlayerPrefs.SetString("UserName", LoginUsernameField.text);
        }
    }

    /// <summary>
    /// Log into the server
    /// </summary>
    public void Login()
    {
        AnimatedCursor.instance.ActivateAnimatedCursor(true);
        LoginErrorMessageField.text = "\n\n\nLogin in progress"; //show login in progress
        LoginInProgress = true;

        //reset lifetime stats so they are requested again after login
        RewardsHandler.ResetLifetimeStats();

        PersistentData.LoginName = LoginUsernameField.text;
        PersistentData.LoginPassword = LoginPasswordField.text;
        // The signup email field is passed as well, so a login uses whatever is typed there, even
        // if empty.
        AccountHandler.accountHandler.Login(LoginUsernameField.text, SignupEmailField.text, LoginPasswordField.text);
    }

    /// <summary>
    /// Register a new user
    /// </summary>
    public void Signup()
    {
        SignupErrorMessageField.text = "\n\n\nSignup in progress"; //show login in progress
        SignupInProgress = true;
        AccountHandler.accountHandler.Signup(SignupUsernameField.text, SignupEmailField.text, SignupPasswordField.text);
    }

    /// <summary>
    /// returns whether the string s is a valid email format
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static bool IsEmail(string s)
    {
        int atIndex = s.IndexOf("@");
        int lastDotIndex = s.LastIndexOf(".");
        return (s.Length >= 5)
                && (atIndex >= 1)
                && ((lastDotIndex - atIndex) > 1);
    }

    /// <summary>
    /// Validate that the email in the SignupEmailField is valid
    /// </summary>
    public void ValidateEmail()
    {
        string Email = SignupEmailField.text;
        SignupErrorMessageField.text = string.Empty;

        if (!IsEmail(Email))
        {
            SignupErrorMessageField.text = SignupErrorHeader + "Invalid Email";
            SignupEmailField.GetComponentInChildren<TextMeshProUGUI>(true).color = InvalidInputColor;
            FieldsInvalid = true;
            EmailValidated = false;
            return;
        }
        EmailValidated = true;
        // Stored only after passing, so Start never revalidates a rejected address.
        PlayerPrefs.SetString("Email", SignupEmailField.text);
    }

    /// <summary>
    /// Validate the email in the changeemail page. Logs in user first if needed.
    /// </summary>
    public void UpdateEmail()
    {
        string Password = ChangeEmailPassword.text;

        if (!string.IsNullOrEmpty(ChangeEmailNewEmail.text))
        {
            // The email is changed only after the password is confirmed; the answer comes back
            // through LoggedInForChangeEmail.
            ControlCenter.instance.CheckCorrectPassword(PlayerUsername, Password);
        }
        else
        {
            ChangeInfoErrorMessage.text = ("\nField Error\n\nPlease enter an email");
        }

    }

    /// <summary>
    /// callback from login attemmpt in Changing email
    /// </summary>
    /// <param name="success"></param>
    public void LoggedInForChangeEmail(bool success)
    {
        if (success)
        {
            string Email = ChangeEmailNewEmail.text;

            if (!IsEmail(Email))
            {
                ChangeEmailNewEmail.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                return;
            }

            ChangeInfoErrorMessage.gameObject.SetActive(true);
            ChangeInfoErrorMessage.text = String.Empty;
            ControlCenter.instance.UpdatePlayerEmail(ChangeEmailNewEmail.text
               , (result) =>
               {
                   if (String.IsNullOrEmpty(result))
                   {
                       ChangeInfoErrorMessage.text = "Contact email changed. Verification email sent.";
                       LogHandler.Log("LoggedInForChangeEmail " + ChangeInfoErrorMessage.text);
                   }
                   else
                   {
                       LogHandler.Log($"LoggedInForChangeEmail err {result}");
                       ChangeInfoErrorMessage.text = result;
                   }
               }
            );
            // Fields are cleared straight after the request is sent, not when the result comes
            // back, so the callback must not read them.
            ChangeEmailNewEmail.text = "";
            ChangeEmailPassword.text = "";
            ChangeEmailNewEmail.GetComponentInChildren<PlaceholderTextHandler>().ReturnPlaceholderText();
            ChangeEmailPassword.GetComponentInChildren<PlaceholderTextHandler>().ReturnPlaceholderText();
        }
        else
        {
            // A failed password check reuses the signup header with the text that ControlCenter
            // last stored.
            ChangeInfoErrorMessage.text = SignupErrorHeader + ControlCenter.LoginResult;
            LogHandler.Log("LoggedInForChangeEmail error " + ChangeInfoErrorMessage.text);
            ChangeEmailPassword.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
        }

    }

    /// <summary>
    /// Validate whether the password and confirmpassword fields match and are not too long
    /// </summary>
    public void ValidatePasswords()
    {
        string Password = SignupPasswordField.text;
        string ConfirmPassword = SignupConfirmPasswordField.text;
        SignupErrorMessageField.text = string.Empty;

        // A mismatch is only reported once both fields have text, so typing the first one does not
        // show an error.
        if (Password != ConfirmPassword && Password != "" && ConfirmPassword != "")
        {
            SignupErrorMessageField.text = SignupErrorHeader + "Passwords must match";
            SignupPasswordField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
            SignupConfirmPasswordField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
            FieldsInvalid = true;
            PasswordsValidated = false;
        }
        else
        {
            // Allowed length is 6 to 100 characters. With either field empty the method returns
            // with no message and leaves PasswordsValidated as it was.
            if (Password.Length < 6 || Password.Length > 100 || ConfirmPassword == "")
            {
                if (Password != "" && ConfirmPassword != "")
                {
                    SignupErrorMessageField.text = SignupErrorHeader + "Passwords must be between 6 and 100 characters long";
                    SignupPasswordField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                    FieldsInvalid = true;
                    PasswordsValidated = false;
                }

                // length of password is outside bounds, or the confirmation is still empty.
                return;
            }

            // Characters that pass the per-keystroke filter can still be refused here by the
            // stricter whole-password check.
            if (!InputValidator.GetComponent<InputValidator>().ValidatePasswordInput(Password))
            {
                SignupErrorMessageField.text = SignupErrorHeader + "Only special characters permitted in passwords are !, ., (), _, and -";
                SignupPasswordField.GetComponentInChildren<TextMeshProUGUI>().color = InvalidInputColor;
                FieldsInvalid = true;
                PasswordsValidated = false;
                return;
            }

            PasswordsValidated = true;
        }
    }

    //checks that field is valid input, clears error messages and signup button if the inputs have been changed
    private void InputFieldChanged(string input, TMP_InputField field)
    {
        ChangeInfoErrorMessage.text = string.Empty;
        SignupErrorMessageField.text = string.Empty;
        LoginErrorMessageField.text = string.Empty;
        LogHandler.Log($"Clearing error field input: {input} field {field}");

        // Editing any field clears every error message on the page, not only the one for this
        // form.
        field.text = InputValidator.GetComponent<InputValidator>().ValidateCharacters(input);

        // Colours are reset only once per error, so fields keep their default tint while typing
        // normally.
        if (FieldsInvalid)
        {
            LoginUsernameField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            LoginPasswordField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            SignupEmailField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            SignupUsernameField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            SignupPasswordField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            SignupConfirmPasswordField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;

            AccountNotFoundText.SetActive(false);

            FieldsInvalid = false;
        }
    }

    //checks that field is valid input, clears error messages and signup button if the inputs have been changed
    private void PasswordFieldChanged(string input, TMP_InputField field)
    {
        ChangeInfoErrorMessage.text = string.Empty;
        SignupErrorMessageField.text = string.Empty;
        LoginErrorMessageField.text = string.Empty;
        LogHandler.Log($"Clearing PasswordFieldChanged error field {field}");

        field.text = InputValidator.GetComponent<InputValidator>().ValidatePasswordCharacters(input);

        // The login and signup password fields are reset here; the change-email password field
        // keeps its error tint.
        if (FieldsInvalid)
        {
            LoginUsernameField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            LoginPasswordField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            SignupPasswordField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;
            SignupConfirmPasswordField.GetComponentInChildren<TextMeshProUGUI>(true).color = StandardInputColor;

            AccountNotFoundText.SetActive(false);

            FieldsInvalid = false;
        }
    }

    /// <summary>
    /// checks that username content is valid, only letters, numbers, dashes, and underscores
    /// </summary>
    public void ValidateUsername()
    {
        string Username = SignupUsernameField.text;
        SignupErrorMessageField.text = string.Empty;
        // Usernames need at least 2 characters; the upper length limit is left to InputValidator
        // and the server.
        if (Username.Length < 2)
        {
            SignupErrorMessageField.text = (SignupErrorHeader + "Username too short");
            UsernameValidated = false;
        }
        else if (!InputValidator.GetComponent<InputValidator>().ValidateInput(Username))
        {
            SignupErrorMessageField.text = (SignupErrorHeader + "Username may only contain letters, numbers, dashes, and underscores.");
            UsernameValidated = false;
        }
        else
        {
            UsernameValidated = true;
            // Only an accepted username is stored, and Start reloads it into both forms.
            PlayerPrefs.SetString("UserName", SignupUsernameField.text);
        }
    }

    /// <summary>
    /// Back Button callback.  Return to home page from login page.
    /// </summary>
    public void LoginBack()
    {
        NavbarHandler.instance.OpenHomePage();
    }

    /// <summary>
    /// Reset the password and confirm password fields when user goes back
    /// </summary>
    public void SignupBack()
    {
        PasswordsValidated = false;
        // Passwords are cleared on the way back, so the signup button stays off until they are
        // entered and validated again.
        SignupConfirmPasswordField.text = null;
        SignupPasswordField.text = null;
        NavbarHandler.instance.OpenLoginPage();
    }

}
