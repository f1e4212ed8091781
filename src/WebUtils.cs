/*
 * Gives a universal time that follows the backend's clock once StartGetNetTime's PlayFab GetTime
 * call has answered. The callback stores the server time and the unscaled local time when it
 * arrived, and GetCurrentUniversalTime adds the unscaled seconds since then. Until an answer
 * arrives, or after a failure, it returns the machine's UTC clock.
 */
using System;
using Assets.Scripts;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Universal time taken from the backend's clock once fetched (the local clock until then), and
/// web pages opened in the browser.
/// </summary>
public class WebUtils
{
    public static readonly WebUtils instance = new WebUtils();

    private static DateTime NetworkBaseTime;

    public static DateTime GetCurrentUniversalTime()
    {
        if (!PersistentData.ReceivedNetworkTime)
        {
            return DateTime.UtcNow;
        }
        // For example, a server time of 12:00:00 received at unscaledTime 100 and read at 130
        // gives 12:00:30.
        return NetworkBaseTime.AddSeconds(Time.unscaledTime - PersistentData.UnscaledTimeNetworkBaseTimeRx);
    }

    public void StartGetNetTime()
    {
        LogHandler.Log("StartGetNetTime");
        PlayFabClientAPI.GetTime(new GetTimeRequest(), result =>
        {
            NetworkBaseTime = DateTime.SpecifyKind(result.Time, DateTimeKind.Utc);
            PersistentData.UnscaledTimeNetworkBaseTimeRx = Time.unscaledTime;
            PersistentData.ReceivedNetworkTime = true;
            LogHandler.Log($"Network time {NetworkBaseTime} local UTC {DateTime.UtcNow}");
        }, error =>
        {
            LogHandler.LogWarning("GetTime failed, using the local clock: " + error.GenerateErrorReport());
        });
    }

    public static void OpenWebPage(string url)
    {
        LogHandler.Log("OpenWebPage " + url);
        Application.OpenURL(url);
    }
}
