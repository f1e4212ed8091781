/*
 * Shows a text box for typing a broadcast message and keeps keyboard focus on it while it is open.
 * On send, it hands the text to GameController, clears the box and hides itself. A static property
 * lets other code tell whether the box was open within the last half second.
 */
using UnityEngine;
using TMPro;



public class BroadcastInput : MonoBehaviour
{
    public static BroadcastInput instance;
    private static float lastTimeActive;
    private TMP_InputField myInputField;

    private AudioSource myAS;
    private static float TimeToCheckCounter;
    /// <summary>
    /// True within 0.5 s of fixed time after the last Update, which only runs while the box is
    /// shown. For example, last active at 10.0 gives true at 10.4 and false at 10.6.
    /// </summary>
    public static bool IsBroadcastInputActiveRecently { get { return Time.fixedTime <= lastTimeActive + 0.5f; } }

    void Awake() { instance = this; }
    
    void Start()
    {
        // the broadcaster is a child of the Canvas, and is hidden at start until it is opened.
        gameObject.SetActive(false);
        myInputField = GetComponentInChildren<TMP_InputField>();
    }

    void Update()
    {
        instance.myInputField.Select();
        instance.myInputField.ActivateInputField();
        lastTimeActive = Time.fixedTime;
    }

    static void ActivateBroadcastInput()
    {
        instance.transform.gameObject.SetActive(true);
    }

    System.Collections.IEnumerator SelectInputField()
    {

        yield return new WaitForEndOfFrame();
        myInputField.Select();
        myInputField.ActivateInputField();
    }

    public void CloseBroadcast()
    {
        transform.gameObject.SetActive(false);
    }

    /// <summary>
    /// The field is cleared before hiding, so the next opening starts empty.
    /// </summary>
    public void SendBroadcastMsg()
    {
        string msg = myInputField.text;
        GameController.instance.SendBroadcastMsg(msg);
        myInputField.text = string.Empty;
        CloseBroadcast();
    }
}
