/*
 * Shows the countdown to doom mode and plays its sounds. At most once per unscaled second, while
 * the game has started and is neither paused nor in pregame, Update recomputes the time left from
 * GameController.TimeToDoomMode, turns the text red in the last four seconds and restarts the
 * "TextDoom" animation once the count is within GameParameters.TimeToShowDoomModeCountDown.
 * DoomCountDownNoise plays a tick or, near zero, hands off to DoomNoise, which swaps the number
 * for a sprite and plays the doom sound once. DestroyCountdownObject clears the animation flag,
 * and the object hides itself once the doom sound has ended, the animation is done and doom mode
 * is on.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Text = TMPro.TMP_Text;
using Assets.Scripts;
using Random = UnityEngine.Random;
using OmniSARTechnologies.Helper;

public class CountDownTextDoom : MonoBehaviour
{

    private float TimeToCheckCounter;
    private Text myTextField;
    public AudioClip countdownSound;
    public AudioClip doomedSound;
    public static bool SuppressCountDown = false;
    private AudioSource myAs;

    private Animator myAnim;

    /// <summary>
    /// Static, so it is shared by every instance; Awake resets it for each new countdown.
    /// </summary>
    private static bool doomNoisePlayed = false;

    private bool animationActive= false;

    private void Awake()
    {
        LogHandler.Log("CountDownTextDoom Awake.");
        doomNoisePlayed = false;
        gameObject.SetActive(true);
        TimeToCheckCounter = 0.0f;
        myTextField = GetComponent<Text>();
        myTextField.text = string.Empty;

        // The source starts with the tick clip; DoomNoise later swaps in doomedSound on the same
        // source.
        myAs = gameObject.AddComponent<AudioSource>();
        myAs.clip = countdownSound;
        myAs.loop = false;
        myAs.playOnAwake = false;
        myAs.volume = 0.65f;

        myAnim = GetComponent<Animator>();
    }
    private void Start()
    {
        LogHandler.Log($"CountDownTextDoom Start  InPregame: {GameController.instance.InPregame}");
    }

    private void Update()
    {
        // Re-read every frame so volume setting changes apply at once; this overrides the 0.65 set
        // in Awake.
        myAs.volume = Assets.Scripts.PersistentData.VolumeLevel;
        if (!SuppressCountDown && ((Time.fixedUnscaledTime >= TimeToCheckCounter) && (!GameController.PauseGame) && GameController.instance.GameStarted && !GameController.instance.InPregame))

        {
            myTextField.text = string.Empty;

            // Throttles the block to once per second: a check at 10.3 schedules the next at 11.3.
            TimeToCheckCounter = Time.fixedUnscaledTime + 1;

            // Example: TimeToDoomMode 20.0 at unscaled time 16.6 gives 3.4, which turns the text
            // red and, when within the threshold, shows "3" after truncation.
            float countDown = GameController.instance.TimeToDoomMode - Time.unscaledTime;
            if (countDown >= 0.0f && countDown <= 4)
            {
                myTextField.color = ColorHelper.HexStrToColor("F30505");
            }

            //*******Switching to Doom Mode *******
            if ((!GameController.instance.DoomMode) && (countDown <= GameParameters.TimeToShowDoomModeCountDown) && !doomNoisePlayed)
            {
                LogHandler.Log("Starting Animation TextDoom");
                myTextField.text = ((int)countDown).ToString();
                myAnim.StopPlayback();
                animationActive = true;
                myAnim.Play("TextDoom");
            }
            
        }

        // All three must hold: the doom sound was started and has finished, and
        // DestroyCountdownObject has ended the animation.
        if (!myAs.isPlaying && !animationActive && doomNoisePlayed && GameController.instance.DoomMode)
        {
            LogHandler.Log($"CountDownTextdoom Update done. Closing object. doomNoisePlayed: {doomNoisePlayed} DoomMode: {GameController.instance.DoomMode} ");
            gameObject.SetActive(false);
        }
    }
    public void DoomCountDownNoise()
    {
        float countDown = GameController.instance.TimeToDoomMode - Time.unscaledTime;
        LogHandler.Log($"DoomCountDownNoise called. doomNoisePlayed: {doomNoisePlayed} countdown: {countDown}  DoomMode: {GameController.instance.DoomMode}");
        if (!SuppressCountDown && !doomNoisePlayed)
        {
            // Example: 0.7 seconds left or doom mode already on plays the doom sound instead of a
            // tick.
            if (countDown < 1 || GameController.instance.DoomMode)
                DoomNoise();
            else
            {
                //play normal countdown sound
                myAs.Stop();
                // Stop before Play restarts the tick from its beginning if the previous one is
                // still sounding.
                myAs.Play();
            }
        }
    }

    public void DoomNoise()
    {
        LogHandler.Log($"DoomNoise called. doomNoisePlayed: {doomNoisePlayed}  DoomMode: {GameController.instance.DoomMode}");
        if (doomNoisePlayed) return;
        LogHandler.Log("DoomNoise switching sprites");
        doomNoisePlayed = true;
        // Replaces the number with sprite index 0 from the text's sprite asset.
        myTextField.text = "<sprite=0>";
        if (myAs.isPlaying)
        {
            LogHandler.Log("DoomNoise stopping previous sound");
            myAs.Stop();
        }
        LogHandler.Log($"DoomNoise start playing doom sound");


        // The flag is already set, so even without this clip no further ticks play for this
        // countdown.
        if (doomedSound == null)
        {
            Debug.LogError($"Missing doomedSound!");
            return;
        }

        myAs.clip = doomedSound;
        myAs.Play();
        LogHandler.Log($"DoomNoise now playing doom sound");
    }

    public void DestroyCountdownObject()
    {
        LogHandler.Log($"DestroyCountdownObject called. Animation completed");
        // Clearing the flag lets the hide check in Update pass once the doom sound ends.
        animationActive = false;
    }
}
