/*
 * Displays a received broadcast message with a sound for a limited time, then hides itself from
 * Update once fixed time passes the stored deadline.
 */
using UnityEngine;
using TMPro;



public class BroadcastText : MonoBehaviour
{
    public static BroadcastText instance;
    private TMP_Text myTextField;

    private AudioSource myAS;
    private static float TimeToCheckCounter;

    void Awake() { instance = this; }

    void Start()
    {
        myTextField = this.GetComponent<TMP_Text>();
        myAS = gameObject.AddComponent<AudioSource>();
        // float.MaxValue keeps Update from hiding anything before the first message arrives.
        TimeToCheckCounter = float.MaxValue;
        // the broadcaster is a child of the Canvas, and so is originally set to disabled. 
        gameObject.SetActive(false);
    }

    void Update()
    {
        if(Time.fixedTime > TimeToCheckCounter)
        {
            gameObject.SetActive(false);
        }
    }

    public void DisplayBroadcast(string msg,int timeSpan = 10)
    {
        transform.gameObject.SetActive(true);
        myTextField.text = msg;
        // The deadline is in fixed time; called at 30 with the default 10, the text hides on the
        // first Update after 40.
        TimeToCheckCounter = Time.fixedTime + timeSpan ;
        myAS.PlayOneShot(SoundsLibrary.Instance.RaspberrySound, Assets.Scripts.PersistentData.VolumeLevel);
    }



}
