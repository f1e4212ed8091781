using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Scripts;
using UnityEngine.UI;

/* Used when a matchmaker has reclaimed a game server - that means we should pop-up a menu
 * notifying the user they have a partner*/
public class SceneRejoiner : MonoBehaviour
{
    private float RejoinTimer;
    private GameObject MenuOverlay;
    public static bool SceneRejoinerActive;
    private static int TimesRetriedLookingForFriend;

    /// <summary>
    /// Only one rejoiner may exist: a second instance destroys itself before touching the shared
    /// static state.
    /// </summary>
    void Awake()
    {
        if (SceneRejoinerActive)
        {
            LogHandler.LogWarning("Ignoring request for another SceneRejoiner Awake");
            Destroy(this.gameObject);
            return;
        }
        SceneRejoinerActive = true;

        LogHandler.Log("SceneRejoiner Awake");

        // Survives the switch to the menu scene, where Update does its work.
        DontDestroyOnLoad(this.gameObject);
        RejoinTimer = 0f;
        MenuOverlay = null;

        /* if we get re-awakened by Solo Menu Scene, then increment number of times we'll look for a friend's server.

    This is a mechanism to try to find a friend's server, unable to connect, and give up.
    So this does nothing when we come back the first time, but when we come back a second time,
    we reset the counter and return to the menu.
         */

        TimesRetriedLookingForFriend = Matchmaker.ForceServerSelectedTrue ? TimesRetriedLookingForFriend + 1 : 0;
        LogHandler.LogWarning("SceneRejoiner Awake TimesRetriedLookingForFriend: " + TimesRetriedLookingForFriend);
    }

    void Start()
    {
        LogHandler.Log("SceneRejoiner Start()");

        // clear friends counter, we're coming back to a scene.
        if (TimesRetriedLookingForFriend >= 2)
        {
            TimesRetriedLookingForFriend = 0;
            if (Matchmaker.ForceServerSelectedTrue)
            {
                PersistentData.ErrorMessageForMenu = "Unable to join friend's server";
                SceneRejoinerActive = false;
                LogHandler.LogWarning("SceneRejoiner Destroy TimesRetriedLookingForFriend: " + TimesRetriedLookingForFriend+" msg: "+ PersistentData.ErrorMessageForMenu);
                Destroy(this.gameObject);
            }
        }
        UIHandler.ReturnToMenu(0f);
    }

    void Update()
    {
        Scene activeScene = SceneManager.GetActiveScene();

        // Nothing happens until the menu scene is active.
        if (activeScene.name != "MenuScene")
        {
            return;
        }

        if(MenuOverlay == null)
        {
            MenuOverlay = GameObject.Find("MenuOverlay");
            if(MenuOverlay == null)
            {
                LogHandler.LogError("Unable to find MenuOverlay ");
            }
            else
            {
                LogHandler.Log("SceneRejoiner getting MenuOverlay");
                // Shows the first child of the overlay; the search repeats each frame until the
                // overlay is found.
                MenuOverlay.transform.GetChild(0).gameObject.SetActive(true);

            }
        }

        // Zero marks an unset timer: the first menu frame starts a one-second wait.
        if(RejoinTimer == 0f)
        {
           RejoinTimer = Time.fixedTime + 1f;
        }

        if(Time.fixedTime > RejoinTimer)
        {
            LogHandler.LogWarning("SceneRejoiner going back to game scene");
            // MaxValue stops a second join from being triggered before the object is gone.
            RejoinTimer = float.MaxValue;
            PersistentData.ClientRequestsServerToEndGame = false;
            PersistentData.ClientRequestsServerToTerminate = false;
            UIHandler.instance.JoinGameNow();
            SceneRejoinerActive = false;
            Destroy(this.gameObject);
        }
    }

    public static void ClearFriendsRetryCounter()
    {
        TimesRetriedLookingForFriend = 0;
    }

}
