/*
 * Shows a "Respawn in N" countdown and its sounds. Once per fixed-time second it decrements
 * GameController.CountDownToShipRespawn, plays a tick and updates the text. When the count reaches
 * zero in a started game outside doom mode, it plays a concluding sound once. The next-tick time
 * is static, so ResetRespawnCountdown pushes the next tick one second out for every instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Text = TMPro.TMP_Text;

using Assets.Scripts;

public class CountDownTextRespawn : MonoBehaviour
{
    private static float TimeToCheckCounter;
    private Text myTextField;

    private AudioSource myAS;

    private bool soundPlayed = false;

    // Start is called before the first frame update
    void Start()
    {
        LogHandler.Log($"CountDownTextRespawn Start GameController.GameIsClient: {GameController.GameIsClient}");
        gameObject.SetActive(true);
        myTextField = GetComponent<Text>();
        myAS = gameObject.AddComponent<AudioSource>();

        ResetRespawnCountdown();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameController.PauseGame) return;

        // A count below 1 or doom mode clears the text, writing it only when not already empty.
        if (GameController.instance.CountDownToShipRespawn < 1 || GameController.instance.DoomMode)
        {
            if(myTextField.text != string.Empty) myTextField.SetText(string.Empty);
            return;
        }

        if (Time.fixedTime >= TimeToCheckCounter)
        {
            // Clearing the flag on each tick lets the concluding sound play after the count
            // reaches zero.
            soundPlayed = false;
            ResetRespawnCountdown();
            if (GameController.instance.CountDownToShipRespawn >= 1)
            {
                if (!myAS.enabled)
                {
                    LogHandler.LogWarning("Trying to play respawn sound for countdwontextrespawn");
                }
                else
                {
                    myAS.PlayOneShot(SoundsLibrary.Instance.RespawnCountdownSound, Assets.Scripts.PersistentData.VolumeLevel);
                }
                // Example: a count of 3 becomes 2 and shows "Respawn in 2"; a count of 1 shows
                // "Respawn in 0", and the concluding sound plays in the same frame.
                GameController.instance.CountDownToShipRespawn -= 1;
                myTextField.text = "Respawn in " + GameController.instance.CountDownToShipRespawn;
            }
        }

        // soundPlayed keeps the concluding sound from repeating; on the next frame the early
        // return above clears the text.
        if (GameController.instance.CountDownToShipRespawn <= 0 && !GameController.instance.DoomMode && GameController.instance.GameStarted && !soundPlayed)
        {
            myAS.PlayOneShot(SoundsLibrary.Instance.RespawnCountdownConcludedSound, Assets.Scripts.PersistentData.VolumeLevel);
            soundPlayed = true;
        }
    }

    public static void ResetRespawnCountdown()
    {
        TimeToCheckCounter = Time.fixedTime + 1;
    }
}
