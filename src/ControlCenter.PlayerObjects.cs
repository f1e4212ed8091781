using System;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Newtonsoft.Json;
using PlayFab.Json;
using PlayFab.ProfilesModels;
using PlayFab.DataModels;
using PlayFab.GroupsModels;
using UnityEngine;
using UnityEngine.SceneManagement;

// This object lives in a lobby scene.   It runs from the time a player logs in until the game ends.  it is preserved across scenes.
public partial class ControlCenter : MonoBehaviour
{
    // Simple method to atempt to make sure the daily login stat is only written once a day.
    public void UpdateConsecutiveLoginStat()
    {
        LogHandler.Assert(true,"UpdateConsecutiveLoginStat is client side only ");
        if (!CanPlayerLogIn || !IsPlayerLoggedIn)
        {
            LogHandler.LogWarning($"LogStat Can not process UpdateConsecutiveLoginStat() CanPlayerLogIn: {CanPlayerLogIn} IsPlayerLoggedIn: {IsPlayerLoggedIn}");
            return;
        }
        
        // The stored value is "<OADay>;<local time and zone>", so only the first part is compared
        // as a day number and the rest is just for reading.
        ReadPlayerObject(LastLoggedInStatUpdated, ((result) =>
        {
            long lastOAdate = 0;
            try
            {
                if (result.ContainsKey(LastLoggedInStatUpdatedKey))
                {
                    var resultParts = result[LastLoggedInStatUpdatedKey].Split(';');
                    // Any other part count leaves lastOAdate at 0, which means no stat is sent
                    // this time but today's day is still written below.
                    if (resultParts.Length == 2)
                    {
                        if (long.TryParse(resultParts[0], out lastOAdate))
                        {
                            LogHandler.LogWarning($"LogStat last LastLoggedInStatUpdated {lastOAdate}");
                        }
                    }
                }

                // ReadPlayerObject reports every failure through an "error" key rather than
                // skipping the callback, so this path still goes on to write today's day.
                if (result.ContainsKey("error"))
                {
                    LogHandler.LogWarning($"LogStat last LastLoggedInStatUpdated error: {result["error"]}");
                }
            }
            catch (Exception e)
            {
                LogHandler.LogError($"LogStat exception processing {nameof(LastLoggedInStatUpdated)}: {e}");
            }

            bool DoStatRequested = false;
            var now = WebUtils.GetCurrentUniversalTime();
            // Truncating the OLE Automation date gives a whole UTC day number, so a run on the
            // next calendar day differs by exactly 1 whatever the hour.
            var todayDay = (long)now.ToOADate();
            if (lastOAdate > 0)
            {
                LogHandler.Log($"LogStat lastOAdate: {lastOAdate} todayDay: {todayDay} ");
                // Only an exact one-day gap counts, so a second login on the same day (gap 0) and
                // a missed day (gap 2 or more) both skip the increment.
                if ((lastOAdate + 1) == todayDay)
                {
                    DoStatRequested = true; // get the stat and set the new day
                }
            }

            var timeZoneInfo = TimeZoneInfo.Local;
            var LogTimeInfo = todayDay.ToString() +  ";" + now.ToLocalTime().ToString() + " " +
                              (timeZoneInfo.IsDaylightSavingTime(now.ToLocalTime()) ? timeZoneInfo.DaylightName : timeZoneInfo.StandardName);
            Dictionary<string, string> objectProgression = new Dictionary<string, string>();
            objectProgression.Add(LastLoggedInStatUpdatedKey, LogTimeInfo);
            
            // after the read above finishes we write the objectc to the server signaling we are logging in
            WritePlayerObject(LastLoggedInStatUpdated,objectProgression,((writeResult) =>
            {
                // Wait until the player object is updated with todays day before allowing the statistic to be updated
                if (string.IsNullOrEmpty(writeResult))
                {
                    LogHandler.Log($"LogStat LastLoggedInStatUpdatedKey done {LogTimeInfo}");
                    // The stat is only sent after the write reports an empty result, which is how
                    // today's day gets recorded before the counter moves.
                    if (DoStatRequested)
                    {
                        GameController.instance.SendRequestStatIncrmentToServer(StatisticHandler.StatisticEnums.DailyConsecutiveLogins, 1);
                    }
                }
            }));
        }));
    }

    
    
    // Read a playerObject in
    public void ReadPlayerObject(string dictionaryName,Action<Dictionary<string,string>> ResultCallBack, string id = null, string type = null)
    {
        // Every failure path below hands this dictionary with a single "error" key to the
        // callback, so callers must check for that key rather than expect a missing callback.
        Dictionary<string, string> errorObject = new Dictionary<string, string>();
        if (id == null)
        {
            // No contexts use your own authenticaiton context
            id = CurrentAuthenticationContext.EntityId;
            // The type is taken from the same context as the id, so a caller passing an id must
            // also pass its type or the entity key has a null type.
            type = CurrentAuthenticationContext.EntityType;
            LogHandler.Log($"ReadPlayerObject reading player object for id: {id} type: {type} dictionaryName: {dictionaryName}");
        }
        else
        {
            LogHandler.Log($"ReadPlayerObject  id: {id} type: {type} dictionaryName: {dictionaryName}");
        }
        try
        {
            PlayFabDataAPI.GetObjects(new GetObjectsRequest()
                {
                    Entity = new PlayFab.DataModels.EntityKey()
                    {
                        Id = id,
                        // playfab allows IDs to be any format "1242r23f" but has types so ids are not duplicated "master_player_account" and "title_player_account"
                        Type = type
                    }
                }, (result) =>
                {
                    LogHandler.Log($"ReadPlayerObject successful id: {id} type: {type} for {dictionaryName} ");
                    if (result.Objects == null)
                    {
                        string error = $"No objects found id: {id} type: {type} for {dictionaryName}";
                        LogHandler.LogError(error);
                        errorObject.Add("error",error);
                        ResultCallBack.Invoke(errorObject);
                    }
                    else
                    {
                        if (result.Objects.ContainsKey(dictionaryName) == false)
                        {
                            string error = $"ReadPlayerObject id: {id} type: {type} No key found for {dictionaryName} may be old account";
                            LogHandler.Log(error);
                            errorObject.Add("error",error);
                            ResultCallBack.Invoke(errorObject);
                        }
                        else
                        {
                            try
                            {
                                //Order is important the result need to be read in as a jsonObject and then as a dictionary
                                JsonObject jsonResult = (JsonObject)result.Objects[dictionaryName].DataObject;
                                // Every value must be a string for this deserialize to succeed, so
                                // objects written with nested or numeric values end up in the
                                // catch below.
                                Dictionary<string, string> resultDictionary =
                                    JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResult.ToString());
                                LogHandler.Log($"ReadPlayerObject successful id: {id} type: {type} for {dictionaryName} jsonResult {jsonResult}");
                                ResultCallBack.Invoke(resultDictionary);
                            }
                            catch (Exception e)
                            {
                                string error =$"ReadPlayerObject decode exception {e}";
                                LogHandler.LogError(error);
                                errorObject.Add("error",error);
                                ResultCallBack.Invoke(errorObject);
                            }
                        }
                    }
                }, (error) =>
                {
                    string errorMessage =
                        $"ReadPlayerObject id: {id} type: {type} as id: {CurrentAuthenticationContext.PlayFabId} as type: {CurrentAuthenticationContext.EntityType} error: {error.GenerateErrorReport()}";
                    LogHandler.LogError(errorMessage);
                    errorObject.Add("error",errorMessage);
                    ResultCallBack.Invoke(errorObject);
                });

        }
        catch (Exception e)
        {
            string error = $"ReadPlayerObject access exception {e}";
            LogHandler.LogError(error);
            errorObject.Add("error",error);
            ResultCallBack.Invoke(errorObject);
        }
    }
    
    // Read a playerObject with masteraccountID
    public void ReadPlayerObjectUsingMasterAccountId(string dictionaryName,Action<Dictionary<string,string>> ResultCallBack, string masterPlayFabId)
    {
        // Get the title Id from the master Id:
        PlayFab.DataModels.EntityKey masterPlayerAccountKey = new PlayFab.DataModels.EntityKey();
        masterPlayerAccountKey.Id = masterPlayFabId;
        masterPlayerAccountKey.Type = "master_player_account"; // valid types are master_player_account and title_player_account

        GetTitlePlayersFromMasterPlayerAccountIdsRequest request = new GetTitlePlayersFromMasterPlayerAccountIdsRequest()
            { TitleId = "YOUR_PLAYFAB_TITLE_ID" };
        request.MasterPlayerAccountIds = new List<string>();
        request.MasterPlayerAccountIds.Add(masterPlayFabId);
        PlayFabProfilesAPI.GetTitlePlayersFromMasterPlayerAccountIds(request,((result) =>
        {
            LogHandler.Log($"ReadPlayerObjectUsingMasterAccountId received back {result.TitlePlayerAccounts.Count} sets");
            // A map without this id, like a failed request below, answers the caller with a single
            // "error" key, as ReadPlayerObject does.
            if (!result.TitlePlayerAccounts.TryGetValue(masterPlayFabId, out var titleKey))
            {
                string error = $"Unable to convert {masterPlayFabId} to title: no title player";
                LogHandler.LogError(error);
                ResultCallBack.Invoke(new Dictionary<string, string> { { "error", error } });
                return;
            }
            LogHandler.Log($@"converted {masterPlayFabId} to title {titleKey.Id} ");
            // Read in the player object t here
            ReadPlayerObject(dictionaryName,ResultCallBack, titleKey.Id,"title_player_account" );
            
        }),((error =>
        {
            LogHandler.LogError($"Unable to convert {masterPlayFabId} to title {error.GenerateErrorReport()} ");
            ResultCallBack.Invoke(new Dictionary<string, string> { { "error", error.GenerateErrorReport() } });
        })));
    }

    public string BuildCondensedCustomization()
    {
        // The field order here must match the index order in ImportCustomizationFromAvatarURL,
        // because the reader takes pieces by position.
        return $"{PersistentData.TotalGamesPlayed}:"
               + PersistentData.PlayerTemplate.ShipBulletKey + ":"
               + PersistentData.PlayerTemplate.ShipExplosionKey + ":" 
               + PersistentData.PlayerTemplate.ShipIonTrailKey + ":" 
               + PersistentData.PlayerTemplate.ShipTypeKey + ":" 
               + PersistentData.PlayerTemplate.ShipSkinKey + ":" 
               + PersistentData.PlayerTemplate.ShipThrusterKey + ":" 
               + PersistentData.PlayerTemplate.ShipBoosterKey + ":" 
               + PersistentData.IpHexString + ":" 
               + $"{(int) PersistentData.ThePlayerStatus}";
    }

    // Import saved customizations from the character Url where we save our information
    // TotalGamesPlayed:BulletKey:ExplosionKey:IonKey:ShipKey:SkinKey:ThrusterKey:BoosterKey[:HostInformation[:PlayerStatus]]
    // Format is Condensed by character Url matches (translate based on order)
    public (int gamesPlayed,ShipTemplate,String HostInformation,PersistentData.PlayerStatus) ImportCustomizationFromAvatarURL(string AvatarUrl)
    {
        // Null, empty, badly sized or unparsable input all end up returning (0, null, null,
        // Offline), so callers must check for a null template.
        if (String.IsNullOrEmpty(AvatarUrl) == false)
        {
            try
            {
                var pieces = AvatarUrl.Split(':');
                // 8 is minimal
                if (pieces is not {Length: < 8 or > 10})
                {
                    string HostInformation = null;
                    var playerServerStatus = PersistentData.PlayerStatus.Offline;
                    // A bad host or status field is logged and left at its default so the ship
                    // data still loads, but a bad games-played count in piece 0 throws to the
                    // outer catch and nothing loads.
                    try
                    {
                        // were sending the DNS HOSTNAME here
                        if (pieces.Length >= 9)
                        {
                            HostInformation = pieces[8];
                            LogHandler.Log($"Setting server info from AvatarURL {HostInformation}");
                        }

                        // NOTE:  this access modifier and avatar url are not terribly safe and can be changed by the player
                        if (pieces.Length >= 10)
                        {
                            // The cast does not check range, so any integer becomes a PlayerStatus
                            // even if no named value matches it.
                            playerServerStatus = (PersistentData.PlayerStatus) int.Parse(pieces[9]);
                            LogHandler.Log($"Setting playerstatus info from AvatarURL {playerServerStatus}");
                        }
                    }
                    catch (Exception e)
                    {
                        LogHandler.LogError($"Bad AvatarUrl player/server info: {e}");
                    }

                    return (int.Parse(pieces[0]), new ShipTemplate
                    {
                        ShipBulletKey = pieces[1],
                        ShipExplosionKey = pieces[2],
                        ShipIonTrailKey = pieces[3],
                        ShipTypeKey = pieces[4],
                        ShipSkinKey = pieces[5],
                        ShipThrusterKey = pieces[6],
                        ShipBoosterKey = pieces[7],
                    }, HostInformation, playerServerStatus);
                }

                LogHandler.LogError($"Invalid AvatarUrl received: {AvatarUrl}");
            }
            catch (Exception e)
            {
                LogHandler.LogError($"Exception on ImportCustomizationFromAvatarURL {e} ");
            }
        }

        return (0, null, null, PersistentData.PlayerStatus.Offline);
    }
    
    private IEnumerator CoroutineSaveCustomizationInAvartUrl(string AvatarUrl = null)
    {
        // safety net we should not come in here as all those who call, dont call if not logged in
        if (CanPlayerLogIn == false)
        {
            LogHandler.Log($@"Guest player not saving customizations");
            yield break;
        }
        // Reject request to write & queue for update after if the write is already in process
        if (CustomizationWriteInProgressAvatarURL == true)
        {
            // The warning is logged only on the first queued request, and more requests while one
            // is queued merge into a single follow-up write.
            if (!CustomizationWriteAfterCompletionRequestedAvatarURL)
            {
                LogHandler.LogWarning($@"SaveCustomizationInAvartUrl write requested but already in progress.  CustomizationWriteAfterCompletionRequestedAvatarURL: {CustomizationWriteAfterCompletionRequestedAvatarURL} now set to true");
            }
            CustomizationWriteAfterCompletionRequestedAvatarURL = true;
            yield break;
        }
        // We can not save our customizations  while loading customizations
        if (LoadCustomizationsInProgress == true)
        {
            LogHandler.Log($@"Not saving customizations as load customizations ongoing");
            yield break;
        }
        // The flag is set before the write starts so any save that arrives meanwhile is queued
        // instead of starting a second write in parallel.
        CustomizationWriteInProgressAvatarURL = true;
        if (AvatarUrl == null)
        {
            // When no value is passed the string is rebuilt at this point, so a queued follow-up
            // save writes the latest data rather than the data seen when it was asked for.
            AvatarUrl = BuildCondensedCustomization();
        }
        LogHandler.Log($"SaveCustomizationInAvartUrl: {AvatarUrl}\n IsPlayerLoggedIn: {IsPlayerLoggedIn} from: {PersistentData.PlayerTemplate.ToString()}\nTotalGamesPlayed {PersistentData.TotalGamesPlayed} status: {PersistentData.ThePlayerStatus} Iphex: {PersistentData.IpHexString} server IP: {PersistentData.ServerIP} Server Port: {PersistentData.ServerPort}");
        //https://docs.microsoft.com/en-us/gaming/playfab/features/data/titlePlayerData/using-file-client
        if (IsPlayerLoggedIn && (LoadCustomizationsInProgress == false)) // Do not do LoadCustomizationsInProgress if the load is ongoing this is the only two codeplaces that call LoadCustomizations()
        {
            WritePlayerAvatarURL(AvatarUrl, (result) =>
            {
                // An empty string means success; any other text is the error report and queues one
                // more write attempt.
                if (result != string.Empty)
                {
                    // If the save failed we failed queue up another writes
                    LogHandler.LogWarning($@"SaveCustomizationInAvartUrl failed {result}. CustomizationWriteAfterCompletionRequestedAvatarURL: {CustomizationWriteAfterCompletionRequestedAvatarURL} Iphex: {PersistentData.IpHexString} server IP: {PersistentData.ServerIP} Server Port: {PersistentData.ServerPort}");
                    CustomizationWriteAfterCompletionRequestedAvatarURL = true;
                }
                else
                {
                    LogHandler.Log($@"SaveCustomizationInAvartUrl success. CustomizationWriteAfterCompletionRequestedAvatarURL: {CustomizationWriteAfterCompletionRequestedAvatarURL} Iphex: {PersistentData.IpHexString} server IP: {PersistentData.ServerIP} Server Port: {PersistentData.ServerPort}");
                }
                // this is not safe.   Maybe player should only save in between scenes.  For now score is done at the lobby scene it starts as false
                CustomizationWriteInProgressAvatarURL = false;
                if (CustomizationWriteAfterCompletionRequestedAvatarURL == true)
                {
                    CustomizationWriteAfterCompletionRequestedAvatarURL = false;
                    StartCoroutine(CoroutineSaveCustomizationInAvartUrl());
                }
            });
        }
        else
        {
            LogHandler.Log($@" Customizations not saved! LoadCustomizationsInProgress:{LoadCustomizationsInProgress}, GetLoginResult: {GetLoginResult() ?? "In Progress"}, IsPlayerLoggedIn: {IsPlayerLoggedIn}, LoadCustomizationsInProgress: {LoadCustomizationsInProgress}, CustomizationWriteInProgressAvatarURL: {CustomizationWriteInProgressAvatarURL}");
            // A null login result is taken to mean login is still going on, so the save tries
            // again every half second until the login result exists or a load starts.
            if (GetLoginResult() == null && (LoadCustomizationsInProgress == false))
            {
                // This call may be called early if it is null we try once more in a few moments
                yield return new WaitForSecondsRealtime(0.5f);
                // Both flags are cleared before the restart so the new attempt does not see its
                // own in-progress flag and stop.
                CustomizationWriteInProgressAvatarURL = false;
                CustomizationWriteAfterCompletionRequestedAvatarURL = false;
                LogHandler.LogWarning($@" Customizations not saved! try again");
                StartCoroutine(CoroutineSaveCustomizationInAvartUrl());
            }
            else
            {
                CustomizationWriteInProgressAvatarURL = false;
                CustomizationWriteAfterCompletionRequestedAvatarURL = false;
                LogHandler.LogError($@" Customizations not saved! quitting");
            }
        }
    }

    /// <summary>
    /// retryNumber counts the retries left after this attempt, so the default of 10 allows up to 11
    /// calls in total.
    /// </summary>
    public void WritePlayerAvatarURL(string url,Action<string> ResultCallBack,int retryNumber = 10,float waitTime = 0)
    {
        StartCoroutine(CoroutineUpdateAvatarUrl(url,ResultCallBack, retryNumber, waitTime));
    }
    
    private IEnumerator CoroutineUpdateAvatarUrl(string AvatarUrl,Action<string> ResultCallBack, int retryNumber,float waitTime)
    {
        LogHandler.Log($"CoroutineUpdateAvatarUrl() retries left {retryNumber} AvatarUrl {AvatarUrl} ");
        if (waitTime > 0)
        {
            LogHandler.LogWarning($"Waiting {waitTime} real seconds before starting Write Avatar Object");
            yield return new WaitForSecondsRealtime(waitTime);
        }
        LogHandler.Log($"Starting Write Player Object after {waitTime} second wait");
        try
        {
            PlayFabClientAPI.UpdateAvatarUrl(new UpdateAvatarUrlRequest()
                    { ImageUrl = AvatarUrl },
                (result) =>
                {
                    // NOTE:Donot write AvatarUrl until it is confirmed. This can lead to data corruption if the avatar is returned in the LoginResult
                    LogHandler.Log($"CoroutineUpdateAvatarUrl successful");
                    ResultCallBack(string.Empty);
                }, (error) =>
                {
                    if (retryNumber > 0)
                    {
                        // If a newer save is already queued, retrying this older value would only
                        // be overwritten, so the failure is passed back straight away and the
                        // queued write takes over.
                        if (CustomizationWriteAfterCompletionRequestedAvatarURL)
                        {
                            LogHandler.LogWarning($"CoroutineUpdateAvatarUrl AvatarUrl: {AvatarUrl} failed with {error.GenerateErrorReport()}. We are not trying again as there is another request already queued up");
                            ResultCallBack(error.GenerateErrorReport());
                        }
                        else
                        {
                            // The server's RetryAfterSeconds is used when given, otherwise the
                            // next try waits 6 seconds.
                            uint retryIn = error.RetryAfterSeconds ?? 6;
                            LogHandler.LogWarning(
                                $"CoroutineUpdateAvatarUrl AvatarUrl: {AvatarUrl} trying again in {retryIn} seconds with {retryNumber - 1} retries left. Err: {error.GenerateErrorReport()}");
                            // Each retry starts a new coroutine with one fewer retry rather than
                            // looping here, so this coroutine ends at once.
                            WritePlayerAvatarURL(AvatarUrl,ResultCallBack, retryNumber - 1, retryIn);
                        }
                    }
                    else
                    {
                        LogHandler.LogError(
                            $"CoroutineUpdateAvatarUrl giving up AvatarUrl: {AvatarUrl} {error.GenerateErrorReport()}");
                        ResultCallBack(error.GenerateErrorReport());
                    }
                });
        }
        catch (Exception e)
        {
            // A throw while sending never calls ResultCallBack, so the in-progress flag of the
            // caller stays set and later saves only queue.
            LogHandler.LogError($"CoroutineUpdateAvatarUrl AvatarUrl {AvatarUrl} retryNumber {retryNumber} exception: {e}");
        }
    }
    
   

    // --- Characteristic Controls
    // This is the function to fireoff all saves and can be called multiple times without hurts
    // NOTE:  This is unique from Save in Avatar url.   this will save on an app switch and not in player dungeons only.
    public void SaveCustomizationForClientOnlyIfLoggedIn()
    {
        // This is the guarded path; SaveCustomizationForClient below starts the same coroutine
        // with no login check and relies on the coroutine's own checks.
        if (ControlCenter.IsPlayerLoggedIn)
        {
                        LogHandler.Log($@"SaveCustomizationForClientOnlyIfLoggedIn: {PersistentData.PlayerTemplate.ToString()} TotalGamesPlayed {PersistentData.TotalGamesPlayed} status: {PersistentData.ThePlayerStatus} server {PersistentData.ServerIP}:{PersistentData.ServerPort}");

            StartCoroutine(CoroutineSaveCustomizationInAvartUrl());
        }
        else
        {
            LogHandler.Log($@"SaveCustomizationForClientOnlyIfLoggedIn SKIPPED: {PersistentData.PlayerTemplate.ToString()} TotalGamesPlayed {PersistentData.TotalGamesPlayed} status: {PersistentData.ThePlayerStatus} server {PersistentData.ServerIP}:{PersistentData.ServerPort}");
        }
    }

    // Plead the case the game would benefit from the save regardless if logged in or not.  if were late night just save since were not saved regardless
    public void SaveCustomizationForClient()
    {
                    LogHandler.Log($@"SaveCustomizationForClient: {PersistentData.PlayerTemplate.ToString()} TotalGamesPlayed {PersistentData.TotalGamesPlayed} status: {PersistentData.ThePlayerStatus} server {PersistentData.ServerIP}:{PersistentData.ServerPort}");
             
        StartCoroutine(CoroutineSaveCustomizationInAvartUrl());
    }


}
