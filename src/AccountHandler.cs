using Assets.Scripts;

/// <summary>
/// The account page's login and signup, carried out by ControlCenter. Their results are read back
/// through ControlCenter.GetLoginResult and GetSignUpResult.
/// </summary>
public class AccountHandler
{
    public static readonly AccountHandler accountHandler = new AccountHandler();

    /// <summary>
    /// The username field may hold a username or an email; ControlCenter falls back to an email
    /// login, which replaces PlayerUsername with the account's username.
    /// </summary>
    public void Login(string username, string email, string password)
    {
        string name = string.IsNullOrEmpty(username) ? email : username;
        LogHandler.Log("AccountHandler Login " + name);
        AccountPage.instance.PlayerUsername = name;
        ControlCenter.instance.LogInPlayerWithUserNameOrEmail(name, password);
    }

    public void Signup(string username, string email, string password)
    {
        LogHandler.Log("AccountHandler Signup " + username);
        ControlCenter.instance.SignUpPlayer(username, email, password);
    }
}
