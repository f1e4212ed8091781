/*
 * Finds the PlayFab multiplayer build that matches this client's version and platform, starts game
 * servers from it, and keeps Clash Cash server details (IP, port, expiration) in a player object
 * whose keys include the version. FindBuildId fills ServerBuildId and AllRegionInfo, and
 * StartServerGetIP then requests a server on that build. Lock and code values are entity objects
 * on a dummy player entity, written with SetObjects and read with GetObjects.
 * WriteClashCashInfoLogBackinPlayer reads the player object, swaps in fresh entries, writes it
 * back, then waits for the dummy player to be logged out and the current player logged back in. It
 * polls every 0.25 s of real time against deadlines, and in most callbacks an empty string means
 * success.
 */
using PlayFab;
using PlayFab.DataModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts;
using PlayFab.MultiplayerModels;
using EntityKey = PlayFab.DataModels.EntityKey;

public partial class ControlCenter : MonoBehaviour
{
    /// <summary>
    /// Resolves ServerBuildId asynchronously, so ServerBuildId is usable only after the success
    /// callback has run.
    /// </summary>
    void FindBuildId()
    {
        // There is no dot between the version and the platform name, so version "1.0" and platform
        // name "Win" give "FinalPilot.1.0Win".
        ServerBuildName = "FinalPilot." +
            GameParameters.VersionString +
            GameParameters.ClientPlatform.BuildName;


        LogHandler.Log("ControlCenter FindBuildId for " + ServerBuildName + " ");


        PlayFabMultiplayerAPI.ListBuildSummariesV2(new ListBuildSummariesRequest
        {
            AuthenticationContext = CurrentAuthenticationContext
        }, result =>
        {
            var buildSummaries = result.BuildSummaries;
            LogHandler.Log(string.Format("BuildSummaries count {0}", buildSummaries.Count));
            // Cleared first so that a build id from an earlier call does not survive when the new
            // listing has no match.
            ServerBuildId = null;
            foreach (var buildSummary in buildSummaries)
            {
                LogHandler.Log("Found a build " + buildSummary.BuildName + " ServerBuildId: " + ServerBuildId + " ");
                // The match is exact and case-sensitive, and the break means the first matching
                // summary wins.
                if (buildSummary.BuildName == ServerBuildName)
                {
                    ServerBuildId = buildSummary.BuildId;
                    var regionConfigurations = buildSummary.RegionConfigurations;
                    LogHandler.Log("Found the build desired: " + buildSummary.BuildName + " ServerBuildId: " + ServerBuildId + " ");
                    // AllRegionInfo is replaced only when a match is found. Capacity 50 is just a
                    // starting size, and more regions are still added.
                    AllRegionInfo = new List<string>(50);
                    foreach (var region in buildSummary.RegionConfigurations)
                    {
                        LogHandler.Log("Adding region: " + region.Region);
                        AllRegionInfo.Add(region.Region);
                    }

                    regionConfigurations.TrimExcess();

                    break;
                }
            }

            // A missing build is reported on the startup display and through the menu error, but
            // unlike an API failure it does not log out.
            if (string.IsNullOrEmpty(ServerBuildId))
            {
                string errorMessage = "Game Servers " + ServerBuildName + " not found";
                LogHandler.LogError(errorMessage);
                DisplayStartupError(errorMessage);

                PersistentData.ErrorMessageForMenu = errorMessage;
                if (UIHandler.instance != null)
                {
                    UIHandler.instance.ActivateMenuError();
                }
            }

        }, error =>
        {
            // If the listing call itself fails, the error is stored for the menu and Logout is
            // called.
            var errorMessage = error.GenerateErrorReport();
            PersistentData.ErrorMessageForMenu = errorMessage;

            LogHandler.LogError("Got error getting BuildSummaries " + errorMessage + " ");

            DisplayStartupError(errorMessage);
            Logout();
        });

    }

    /// <summary>
    /// The lock key includes the full build name, so each version and platform pair has its own
    /// lock.
    /// </summary>
    string LockKeyName => "LockKey" + ServerBuildName;

    /// <summary>
    /// The callback receives an empty string on success or the PlayFab error report on failure.
    /// </summary>
    public void SetLockKey(string value, Action<string> ResultCallBack)
    {
        SetDummyPlayerEntityKey(LockKeyName, value, ResultCallBack);
    }

    /// <summary>
    /// Stores one entity object named keyName whose data is the dictionary {keyName: value}.
    /// Readers therefore look the name up twice, first as the object name and then as the field
    /// inside, which is what ReadDummyPlayerEntityObject does.
    /// </summary>
    void SetDummyPlayerEntityKey(string keyName, string value, Action<string> ResultCallBack)
    {
        LogHandler.Log("ControlCenter SetDummyPlayerEntityKey(" + keyName + ", " + value + ")");

        var builder = new Dictionary<string, object> { { keyName, value } };

        List<SetObject> objects = new List<SetObject>
        {
            new SetObject()
            {
                ObjectName = keyName,
                DataObject = builder
            }
        };

        // The write goes to the dummy player's entity, identified by DummyPlayerEntityId and
        // DummyPlayerEntityType, and not to the signed-in player.
        PlayFabDataAPI.SetObjects(new SetObjectsRequest
        {
            Entity = new EntityKey { Id = DummyPlayerEntityId, Type = DummyPlayerEntityType },
            Objects = objects
        },
        result => {
            LogHandler.Log("SetKey "+ keyName + " successful");
            ResultCallBack.Invoke(string.Empty);
        }, error => {

            LogHandler.LogError("SetKey " + keyName + " error: " + error.GenerateErrorReport());
            ResultCallBack.Invoke(error.GenerateErrorReport());
        });
    }

    /// <summary>
    /// Yields the stored lock value, or an empty string if the object exists but has no field of
    /// that name.
    /// </summary>
    public void ReadLockKey(Action<string> ResultCallBack, Action<string> ErrorCallBack)
    {
        ReadDummyPlayerEntityObject(LockKeyName, ResultCallBack, ErrorCallBack);
    }


    /// <summary>
    /// Passes a null IP and port -1, so the stored IP and port are kept and only the expiration is
    /// rewritten to now plus TotalZoneClosureTimes plus 90 seconds. The result is ignored.
    /// </summary>
    public void ExpireClashCashServer()
    {
        LogHandler.Log("ExpireClashCashServer()");

        if (IsDummyPlayerLoggedIn)
        {
            StartCoroutine(WriteClashCashInfoLogBackinPlayer(null, -1, PlaceZones.instance.TotalZoneClosureTimes + 90, result => { return; }));
        }
        else
        {
            LogHandler.LogError("Dummy player in ExpireClashCashServer not logged in");
        }
    }

    /// <summary>
    /// Gives (IP, port) for a live server, or ("", -1) when this version has no server entry or its
    /// entry has expired. ErrorCallBack gets read failures, a bad or non-UTC expiration, an
    /// expiration too far ahead, and a bad port.
    /// </summary>
    void ReadClashCashServer(Action<(string IP, int Port)> ResultCallBack , Action<string> ErrorCallBack)
    {
        LogHandler.Log("ReadClashCashServer");



        ReadPlayerObject(ClashCashServerKey, result => {
            // These keys use the version but not the platform name, unlike ServerBuildName.
            // Version "1.0" gives "FinalPilot.1.0.ClashCashServerIP".
            string IPKey = "FinalPilot."+ GameParameters.VersionString 
                + "."+ "ClashCashServerIP";
            string PortKey = "FinalPilot." + GameParameters.VersionString
                + "." + "ClashCashServerPort";

            string ExpirationKey = "FinalPilot." + GameParameters.VersionString
                + "." + "ClashCashServerExpiration";

            LogHandler.LogWarning("Getting Cash Clash Server IpKey: " + IPKey + " PortKey: " + PortKey);

            string objectResult = null;
            string errorMessage = "Null error";

            // A null result, or one carrying an "error" entry, counts as a failed read. With no
            // message, "Null error" is reported.
            if (result == null || result.TryGetValue("error", out objectResult))
            {
                if (objectResult != null)
                {
                    errorMessage = (string)objectResult;
                }
                LogHandler.LogWarning("ReadClashCashServer error " + errorMessage);
                ErrorCallBack.Invoke(errorMessage);
            }
            else
            {
                try
                {
                    // A missing IP or port means no server was recorded for this version, which is
                    // a normal outcome and not an error.
                    if (!(result.ContainsKey(IPKey) && result.ContainsKey(PortKey)))
                    {
                        LogHandler.LogWarning("ReadClashCashServer keys not found for this build");
                        ResultCallBack.Invoke((string.Empty, -1));
                        return;
                    }

                    string IP = result[IPKey];
                    string PortStr = result[PortKey];
                    // Any exception in this block, such as one from an entry that is not there, is
                    // caught below and passed to ErrorCallBack.
                    string ExpirationStr = result[ExpirationKey];
                    if (!string.IsNullOrEmpty(ExpirationStr) && long.TryParse(ExpirationStr, out long expirationLong))
                    {
                        // FromBinary reverses the ToBinary value written by
                        // WriteClashCashInfoLogBackinPlayer and keeps the DateTimeKind, which the
                        // UTC checks below depend on.
                        DateTime expiration = DateTime.FromBinary(expirationLong);

                        DateTime currentUniversalTime = WebUtils.GetCurrentUniversalTime();
                        string error = null;
                        // Both times must be UTC before they are compared, otherwise a time-zone
                        // offset could shift the expiry by hours.
                        if (currentUniversalTime.Kind != DateTimeKind.Utc)
                        {
                            error = string.Format("Clash Cash currentUniversalTime not UTC: {0}", currentUniversalTime.Kind);
                        }
                        else if(expiration.Kind != DateTimeKind.Utc)
                        {
                            error = string.Format("Clash Cash expiration time from Playfab not UTC: {0}", expiration.Kind);
                        }
                        else if (expiration.CompareTo(currentUniversalTime) <= 0)
                        {
                            LogHandler.Log(string.Format("Clash Cash expired:  {0} local expired: {1} Universal now:  {2} Local: {3} ", expiration, expiration.ToLocalTime(), currentUniversalTime, currentUniversalTime.ToLocalTime()));
                            ResultCallBack.Invoke((string.Empty, -1));
                            return;
                        }
                        else
                        {
                            LogHandler.Log(string.Format("Clash Cash not expired! {0} now is {1}", expiration, currentUniversalTime));
                            TimeSpan expirationDif = expiration - currentUniversalTime;
                            // The limit is 1800 seconds. An expiration 45 minutes ahead is 2700
                            // seconds away, which is over the limit, so ErrorCallBack is called
                            // and no server is returned.
                            if (expirationDif.TotalSeconds > 1800.0f)
                            {
                                error = string.Format("Clash Cash expiration time is too far in future. Expiring it now {0} ", expiration);
                            }
                        }

                        if (!string.IsNullOrEmpty(error))
                        {
                            LogHandler.LogError(error);
                            ErrorCallBack.Invoke(error);
                            return;
                        }
                    }
                    else
                    {
                        // An empty or unparsable expiration is an error even when the IP and port
                        // are present.
                        string error = "Bad Clash Cash Expiration string in PlayFab";
                        LogHandler.LogError(error);
                        ErrorCallBack.Invoke(error);
                        return;
                    }
                    int ClashCashServerPort;
                    // Port parsing is checked last, so an expired entry returns ("", -1) even if
                    // its port is malformed.
                    if (!int.TryParse(PortStr, out ClashCashServerPort))
                    {
                        ErrorCallBack.Invoke("ReadClashCashServerPort: Bad Port Value");
                        return;
                    }
                    LogHandler.Log("ReadClashCashServer success");
                    ResultCallBack.Invoke((IP, ClashCashServerPort));

                }
                catch (Exception e)
                {
                    LogHandler.LogError(string.Format("ReadClashCashServer exception {0}", e));
                    ErrorCallBack.Invoke(e.ToString());
                }
            }

        }, null);
    }

    public void ReadClashCashCodeKey(Action<string> ResultCallBack, Action<string> ErrorCallBack)
    {
        ReadDummyPlayerEntityObject(ClashCashCodeKey, ResultCallBack, ErrorCallBack);
    }

    /// <summary>
    /// Fetches all objects of the dummy entity, then the object named key, then the field named key
    /// inside it. A missing object list or object is an error, while a missing field succeeds with
    /// an empty string.
    /// </summary>
    void ReadDummyPlayerEntityObject(string key, Action<string> ResultCallBack, Action<string> ErrorCallBack)
    {
        LogHandler.Log("ControlCenter ReadDummyPlayerEntityObject() " + key);

        PlayFabDataAPI.GetObjects(new GetObjectsRequest { Entity = new EntityKey { Id = DummyPlayerEntityId, Type = DummyPlayerEntityType } },
        result => {
             

            LogHandler.Log("ReadDummyPlayerEntityObject successful for " + key + " ");
            if (result.Objects == null)
            {
                LogHandler.LogError("No objects found for " + key);
                ErrorCallBack.Invoke("No objects found for " + key);
                return;
            }
            else if (!result.Objects.ContainsKey(key))
            {
                LogHandler.LogError("No key found for " + key);
                ErrorCallBack.Invoke("No key found for " + key);
                return;
            }

            // The cast assumes the data came back as a PlayFab JsonObject. Any other type throws
            // inside this callback.
            PlayFab.Json.JsonObject jsonResult = (PlayFab.Json.JsonObject)result.Objects[key].DataObject;

            string objectResult = string.Empty;
            LogHandler.Log(string.Format("ReadDummyPlayerEntityObject successful for {0} jsonResult received", key));

            if (jsonResult.TryGetValue(key, out object TryObj))
            {
                objectResult = TryObj.ToString();
                LogHandler.Log("ReadDummyPlayerEntityObject successful for " + key + " value read");
            }
            
            ResultCallBack.Invoke(objectResult);
        },
        error => {
            var errorMessage = error.GenerateErrorReport();
            LogHandler.LogError("ReadLockKey error: " + errorMessage);
            ErrorCallBack.Invoke(errorMessage);
        });
    }


    /// <summary>
    /// ServerBuildId must already be set by FindBuildId. The request uses the title authentication
    /// context, not the player's.
    /// </summary>
    public void StartServerGetIP(string sessionId, Action<string> ResultCallBack)
    {
        LogHandler.Log("ControlCenter StartServerGetIP()");
        // The regions are listed in preference order for PlayFab's placement.
        List<string> PreferedRegion = new List<string>() { "CentralUs", "EastUs", "WestUs" };

        var titleApiSettings = PlayFabSettings.staticSettings;
        var titleAuthContext = GetTitleAuthContext();

        PlayFabMultiplayerInstanceAPI api = new PlayFabMultiplayerInstanceAPI(titleApiSettings, titleAuthContext);

        LogHandler.Log("Starting a Server for buildId " + ServerBuildId + " sessionId " + sessionId);
        var request = new RequestMultiplayerServerRequest
        {
            AuthenticationContext = titleAuthContext,
            BuildId = ServerBuildId,
            PreferredRegions = PreferedRegion,
            SessionId = sessionId,
            SessionCookie = "" // not used right now.
        };
        api.RequestMultiplayerServer(request, (result) =>
        {
            // Only the first port the server reports is used, both here and in everything written
            // below.
            var ServerIP = string.Format("{0}:{1}", result.IPV4Address, result.Ports[0].Num);

            LogHandler.Log("Started a server ServerId: " + result.ServerId + " at " + ServerIP
                + " Server IP: " + result.IPV4Address);

            // UIHandler.instance is used without a null check on this path.
            UIHandler.instance.SubmitServerIP(result.IPV4Address);
            UIHandler.instance.SubmitServerPort(result.Ports[0].Num.ToString());

            // Server details are recorded only for spectate-only sessions with a valid Clash Cash
            // code, with an expiration TimeToDoomMode seconds ahead. ResultCallBack is handed on,
            // so the caller hears back only after the player is logged back in.
            if (PersistentData.ValidClashCashCode && PersistentData.SpectateOnlyFlag)
            {
                if (IsDummyPlayerLoggedIn)
                {
                    StartCoroutine(WriteClashCashInfoLogBackinPlayer(result.IPV4Address, result.Ports[0].Num,
                        GameParameters.TimeToDoomMode, ResultCallBack));
                }
                else
                {
                    LogHandler.LogError("Dummy player in start server not logged in");
                    // This failure reports an empty string, the same value as success.
                    ResultCallBack.Invoke(string.Empty);
                }
            }
            else
            {
                ResultCallBack.Invoke(string.Empty);
            }

        }, (error) =>
        {
            var errorMessage = error.GenerateErrorReport();
            LogHandler.LogError("Got error RequestMultiplayerServer " + errorMessage + " ");
            ResultCallBack.Invoke(errorMessage);
        });
    }

    /// <summary>
    /// Read, edit, write, then switch back to the player. A failure at any step before the login
    /// check goes to ClashCashServerErrorReturnToMenu and ends the coroutine without invoking
    /// ResultCallBack.
    /// </summary>
    IEnumerator WriteClashCashInfoLogBackinPlayer(string IPV4Address, int port, float expirationOffset, Action<string> ResultCallBack)
    {
        LogHandler.LogWarning(string.Format("Starting WriteClashCashInfoLogBackinPlayer IPV4Address {0}:{1} expirationOffset: {2}", IPV4Address ?? "null", port, expirationOffset));
        bool setDone = false;
        bool readDone = false;
        // Unscaled time is used so the deadline still advances when Time.timeScale is zero.
        float TimeoutPlayfab = Time.unscaledTime + 5.0f;
        Dictionary<string, string> ClashCashServerDict = null;
        ReadPlayerObject(ClashCashServerKey, result =>
        {
            string errorMessage = null;
            string playFabErrorMessage = "Null error";


            if (result == null || result.TryGetValue("error", out errorMessage))
            {
                if (errorMessage != null)
                {
                    playFabErrorMessage = errorMessage;
                }
                LogHandler.LogError("ReadClashCashServer error " + playFabErrorMessage);
                string ErrorMessage = "Can't save Cash Clash Server Info. Aborting: " + playFabErrorMessage;
                ClashCashServerErrorReturnToMenu(ErrorMessage);

                // readDone stays false after a read error, so the loop below keeps waiting until
                // this 15 s deadline and then also reports a timeout.
                TimeoutPlayfab = Time.unscaledTime + 15.0f;
            }
            else
            {
                // The cast requires the read result to be a Dictionary<string,string>. It is
                // edited in place and written back whole, so its other entries are kept.
                ClashCashServerDict = (Dictionary<string, string>)result;
                readDone = true;
            }

        }, null);

        string IPKey = "FinalPilot."+ GameParameters.VersionString
            + "."+ "ClashCashServerIP";
        string PortKey = "FinalPilot." + GameParameters.VersionString
            + "." + "ClashCashServerPort";
        string ExpirationKey = "FinalPilot." + GameParameters.VersionString
            + "." + "ClashCashServerExpiration";

        // The human-readable copy is only written. ReadClashCashServer never reads it.
        string ExpirationKeyClearText = "FinalPilot." + GameParameters.VersionString
    + "." + "ClashCashServerExpirationClearText";

        // Polls every 0.25 s of real time until the read callback sets readDone or the deadline
        // passes.
        while (!readDone)
        {
            if (Time.unscaledTime > TimeoutPlayfab)
            {
                string playFabErrorMessage = "timed Out";

                LogHandler.LogWarning("ReadClashCashServer error " + playFabErrorMessage);
                string ErrorMessage = "Can't read Cash Clash Server Info. Aborting: " + playFabErrorMessage;
                ClashCashServerErrorReturnToMenu(ErrorMessage);
                yield break;
            }
            yield return new WaitForSecondsRealtime(0.25f);
        }
        // A null IP means only the expiration is refreshed, which is the ExpireClashCashServer
        // path.
        if (IPV4Address != null)
        {
            // Each old entry is removed before Add because Dictionary.Add throws on a key that
            // already exists.
            if (ClashCashServerDict.ContainsKey(IPKey))
            {
                LogHandler.LogWarning("Removing older key " + IPKey);
                ClashCashServerDict.Remove(IPKey);
            }

            if (ClashCashServerDict.ContainsKey(PortKey))
            {
                LogHandler.LogWarning("Removing older key " + PortKey);
                ClashCashServerDict.Remove(PortKey);
            }

            ClashCashServerDict.Add(IPKey, IPV4Address);
            ClashCashServerDict.Add(PortKey, port.ToString());
        }
        else
        {
            LogHandler.Log("Not replacing port or IP in clash cash server info");

        }

        if (ClashCashServerDict.ContainsKey(ExpirationKey))
        {
            LogHandler.LogWarning("Removing older ExpirationKey " + ExpirationKey);
            ClashCashServerDict.Remove(ExpirationKey);
        }

        if (ClashCashServerDict.ContainsKey(ExpirationKeyClearText))
        {
            LogHandler.LogWarning("Removing older ExpirationKeyClearText " + ExpirationKeyClearText);
            ClashCashServerDict.Remove(ExpirationKeyClearText);
        }

        // The expiration is UTC now plus the offset, so an offset of 300 gives five minutes from
        // now. Offsets above 1800 make ReadClashCashServer reject the entry until it is closer
        // than 1800 seconds.
        DateTime timeOfExpiration = WebUtils.GetCurrentUniversalTime();
        timeOfExpiration = timeOfExpiration.AddSeconds(expirationOffset);
        string expiration = timeOfExpiration.ToBinary().ToString();
        ClashCashServerDict.Add(ExpirationKey, expiration);

        TimeZoneInfo localZone = TimeZoneInfo.Local;
        // The zone name follows daylight saving at the expiration moment, not at the current
        // moment.
        string zoneName = localZone.IsDaylightSavingTime(timeOfExpiration) ?
            localZone.DaylightName : localZone.StandardName;

        string expirationClearTest = timeOfExpiration.ToLocalTime().ToString() + " " + zoneName;
        ClashCashServerDict.Add(ExpirationKeyClearText, expirationClearTest);

        LogHandler.Log(string.Format("Adding expiration time {0} = expirationOffset: {1} + current time {2}",
            expirationClearTest, expirationOffset, WebUtils.GetCurrentUniversalTime().ToLocalTime()));

        // The write gets a fresh 5 s deadline, measured from after the read and the edits.
        TimeoutPlayfab = Time.unscaledTime + 5.0f;

        WritePlayerObject(ClashCashServerKey, ClashCashServerDict, result =>
        {
            // A write failure leaves setDone false, so the wait below also ends in a timeout
            // report.
            if (!string.IsNullOrEmpty(result))
            {
                LogHandler.LogError("WriteClashCashInfoLogBackinPlayer failed " + result);
                string ErrorMessage = "Can't write Cash Clash Server Info. Aborting: " + result;
                ClashCashServerErrorReturnToMenu(ErrorMessage);
            }
            else
            {
                LogHandler.Log("WriteClashCashInfoLogBackinPlayer success");
                setDone = true;
            }
        }, 5, 0.0f);


        while (!setDone)
        {
            if (!setDone && Time.unscaledTime > TimeoutPlayfab)
            {
                string playFabErrorMessage = "timed Out";

                LogHandler.LogWarning("ReadClashCashServer error " + playFabErrorMessage);
                string ErrorMessage = "Can't write Cash Clash Server Info. Aborting: " + playFabErrorMessage;
                ClashCashServerErrorReturnToMenu(ErrorMessage);
                yield break;
            }
            yield return new WaitForSecondsRealtime(0.25f);
        }

        // The dummy player must be swapped out for the current player before the caller is told
        // the result.
        if (IsDummyPlayerLoggedIn)
        {
            LogOutDummyPlayerLogInCurrentPlayer();
            TimeoutPlayfab = Time.unscaledTime + 5.0f;

            // Waits up to 5 s for the dummy player to be logged out and the player to be logged
            // in.
            while ((IsDummyPlayerLoggedIn || !IsPlayerLoggedIn) && Time.unscaledTime < TimeoutPlayfab)
            {
                yield return new WaitForSecondsRealtime(0.25f);
            }
        }

        // This checks the final login state even when no swap was attempted, so the player not
        // being logged in also fails here.
        if (IsDummyPlayerLoggedIn || !IsPlayerLoggedIn)
        {
            LogHandler.LogError("Unable to log player back in");
            ResultCallBack.Invoke("Unable to log player back in");
            yield break;
        }

        ResultCallBack.Invoke(string.Empty);
        yield break;
    }


    /// <summary>
    /// The coroutine handle is kept in GetClashInfoCoroutine so that StopClashCashServerInfo can
    /// stop it later.
    /// </summary>
    public void RequestClashCashServerInfo()
    {
        LogHandler.Assert(true, "RequestClashCashServerInfo called from server");

        // When the Clash Cash subsystem is disabled, nothing is started and only a warning is
        // logged.
        if (GameParameters.cSubsystemClashCash)
        {
            LogHandler.Log("RequestClashCashServerInfo active");
            GetClashInfoCoroutine = GetClashCashServerInfo();
            StartCoroutine(GetClashInfoCoroutine);
        }
        else
        {

            LogHandler.LogWarning("RequestClashCashServerInfo not active");
        }
    }

    public void StopClashCashServerInfo()
    {
        LogHandler.LogWarning("Stoping RequestClashCashServerInfo()");
        // Clearing the handle after stopping means repeated stop calls, or a stop with nothing
        // running, do nothing.
        if (GetClashInfoCoroutine != null)
        {
            StopCoroutine(GetClashInfoCoroutine);
            GetClashInfoCoroutine = null;
        }
    }
}
