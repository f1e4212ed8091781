/*
 * Keeps one persistent SteamScript and guards Steam login so attempts do not overlap. Login sets a
 * progress flag and either starts a coroutine that clears the flag after the retry delay, or
 * reports an error to the menu when SteamManager is not initialized.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine;
using Assets.Scripts;
using System.Collections;

public class SteamScript : MonoBehaviour
{
    public void Awake()
    {
        // A second copy destroys itself, so the first one stays the only instance across scene
        // loads.
        if (instance != null)
        {
            LogHandler.LogWarning("Closing extra SteamScript");
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);

        LastErrorUserNotFound = false;
    }

    private void GetSteamAuthTicket()
    {

    }

    public bool LastErrorUserNotFound = false;
    public void LinkAccountToSteam()
    {
        LogHandler.LogWarning(string.Format(" LinkAccountToSteam {0}", SteamManager.Initialized));

    }


    IEnumerator CoroutineLoginSteam(Action<LoginResult> ResultCallback)
    {
        // Uses real time so a paused or scaled timescale does not lengthen the wait; Login can run
        // again only after the flag below is cleared.
        yield return new WaitForSecondsRealtime(GameParameters.cSteamLoginTimeBetweenRetries);
        SteamLoginProgress = false;
    }

    bool SteamLoginProgress = false;
    static uint ticketSize = 0;
    int TimesRetriedOnTicketFailure = 0;
    public void Login(Action<LoginResult> ResultCallback)
    {
        // Stops overlapping attempts. A call while the flag is set does nothing; the flag is cleared
        // when an attempt fails or finishes.
        if (!SteamLoginProgress)
        {
            SteamLoginProgress = true;

            LogHandler.LogWarning(string.Format(" Starting steam login. {0}", SteamManager.Initialized));

            if (SteamManager.Initialized)
            {
                // Retry count and ticket size are reset at the start of each attempt.
                TimesRetriedOnTicketFailure = 0;
                ticketSize = 0;
                StartCoroutine(CoroutineLoginSteam(ResultCallback));
            }
            else
            {
                // The message is stored for the menu and as ControlCenter's login result before
                // the error panel is shown.
                PersistentData.ErrorMessageForMenu = "Steam Manager did not initialize";
                ControlCenter.LoginResult = PersistentData.ErrorMessageForMenu;
                LogHandler.LogError(PersistentData.ErrorMessageForMenu);
                SteamLoginProgress = false;
                if (UIHandler.instance != null)
                {
                   UIHandler.instance.ActivateMenuError();
                }
            }
        }
    }


    public static SteamScript instance = null;
    private static byte[] ticketBlob = new byte[2048];
    private static string steamTicket = string.Empty;
}
