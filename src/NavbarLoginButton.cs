using Assets.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the login or logged-in state in the navbar and hides or shows the navbar as a whole.
/// </summary>
public class NavbarLoginButton : MonoBehaviour
{
    public static NavbarLoginButton instance;
    public GameObject LoginButton;
    public Button SignOutButton;
    public GameObject ReturnButton;
    public GameObject Navbar;
    public TextMeshProUGUI UsernameText;
    public GameObject AccountButton;

    private void Awake()
    {
        instance = this;
    }


    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnDestroy()
    {
        instance = null;
    }

    /**
     * This method switches to the logged in state of the button
     */
    public void HandleLogin(string username)
    {
        LogHandler.Log("HandleLogin " + username);
        LoginButton.SetActive(false);
        SignOutButton.interactable = true;
        AccountButton.gameObject.SetActive(true);
        UsernameText.SetText(username);
        Navbar.SetActive(true);
    }


    /**
     * This method switches to the logged out state of the button
     */
    public void HandleLogout()
    {
        LogHandler.Log("HandleLogout " + UsernameText.text);
        LoginButton.SetActive(true);
        SignOutButton.interactable = false;
        AccountButton.gameObject.SetActive(false);
    }

    public void HideNavbar()
    {
        Navbar.SetActive(false);
    }

    public void ShowNavbar()
    {
        Navbar.SetActive(true);
    }
}
