/*
 * Builds a network and performance readout once per GameParameters.TimeBetweenLagCounts interval.
 * It turns WebRTCclass.LagCount into a per-second rate, keeps a running average of those rates in
 * static fields, and writes ping, lag, throttle, graphics and status lines into the attached text.
 * Whenever the lag or throttle figures change it logs them, then zeroes the lag counter for the
 * next interval.
 */
using Assets.Scripts;
using TMPro;
using UnityEngine;

public class PingDisplay : MonoBehaviour
{
    private TMP_Text pingText;
    public static float LastLagCountPerSecond=0;
    private static float RunningLagTotal=0;
    private static int RunningLagCount=0;
    private float timeForNextLagOutput;
    public static float LagAverage = 0;

    // Start is called before the first frame update
    void Start()
    {
        pingText = GetComponent<TMP_Text>();
        timeForNextLagOutput = 0f;
        LastLagCountPerSecond = 0;
        RunningLagTotal = 0;
        // The count starts at 1 because it is the divisor for the first average and grows only
        // after each use.
        RunningLagCount = 1;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.fixedTime >= timeForNextLagOutput)
        {
            // Elapsed time runs from the previous tick's scheduled time: with an interval of 1, a
            // tick scheduled at 6 that runs at 6.02 divides by 1.02, so 51 lags give 50 per
            // second; the first tick, scheduled at 0, divides by fixedTime plus one interval.
            var timeSinceLastLagOutput = Time.fixedTime - (timeForNextLagOutput - GameParameters.TimeBetweenLagCounts);
            LastLagCountPerSecond = (float)WebRTCclass.LagCount / timeSinceLastLagOutput;
            RunningLagTotal += LastLagCountPerSecond;
            // The average is truncated to a whole number: a total of 7.5 over a count of 2 gives
            // 3.
            LagAverage = (int)(RunningLagTotal / RunningLagCount);
            var gc = GameController.instance;
            var GodModeActive = false;
            int cameraFollowID = gc.CameraFollowID;
            // A negative follow id means nothing is followed, so god mode is reported as off.
            if (cameraFollowID >= 0)
            {
                GodModeActive = gc.AllSpaceGameObjects[cameraFollowID] != null && gc.AllSpaceGameObjects[cameraFollowID].GodMode;
            }

            var displayFrame = new System.Text.StringBuilder();
            displayFrame.AppendLine(string.Format("Ping: {0} ms", GameController.instance.LastPingDuration));
            displayFrame.AppendLine(string.Format("Lag/Avg: {0}/{1}", (int)(LastLagCountPerSecond), (int)(LagAverage)));
            displayFrame.AppendLine(string.Format("[{0}]Throtl: {1}{2}{3}", LogHandler.CurrentUTCtag(), NetworkClient.Throttle, GodModeActive ? "g" : "", GameController.PauseGame ? "p" : ""));
            displayFrame.AppendLine(string.Format("Grph Qual:{0} FPS:{1}", PersistentData.GraphicsQuality, UIHandler.CurrentFPS));

            if (gc.SpectatorsCount > 0)
            {
                displayFrame.AppendLine(string.Format("Spectators: {0} {1}", gc.SpectatorsCount, PersistentData.MyPlayerName));
            }

            if (PersistentData.ValidClashCashCode)
            {
                displayFrame.AppendLine(string.Format("Clash: {0}:{1}", PersistentData.ServerIP, PersistentData.ServerPort));
            }

            if (ControlCenter.IsDummyPlayerLoggedIn)
            {
                displayFrame.AppendLine("** WARNING not logged in");
            }

            pingText.text = displayFrame.ToString();

            Vector3 thisStat = new Vector3(LastLagCountPerSecond, LagAverage, NetworkClient.Throttle);
            if (thisStat != lastStats)
            {
                LogHandler.Log($"Changed Lag per second: {LastLagCountPerSecond} Average per second: {LagAverage} Throttle: {NetworkClient.Throttle} from {lastStats.x}, {lastStats.y}, {lastStats.z}");
                lastStats = thisStat;
            }
            RunningLagCount++;
            // Zeroing the shared counter after reading it makes each rate cover a single interval.
            WebRTCclass.LagCount = 0;
            timeForNextLagOutput = Time.fixedTime + GameParameters.TimeBetweenLagCounts;
        }
    }
    static private Vector3 lastStats=Vector3.zero;
}
