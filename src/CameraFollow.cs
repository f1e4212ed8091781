using System;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Follows the ship with index currentlyWatching, re-picks a target when that ship dies, and pushes
/// the anti-aliasing settings to the URP camera data and pipeline asset every frame.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    public GameObject CameraFollowGameObject;

    private Camera myCamera;
    public UniversalAdditionalCameraData myUniCameraData;
    public UniversalRenderPipelineAsset myUniRenderPipelineAsset;

    string spectatingPlayerName = string.Empty;

    private Vector2 LastCameraLocation;

    /// <summary>
    /// Set in Awake, so other scripts see the most recently awakened CameraFollow.
    /// </summary>
    public static CameraFollow instance;

    float TimeStarted = -1;
    private bool activeWatching;
    private Volume myVolume;
    /// <summary>
    /// Zero means no sync wait is running; otherwise it is the fixedTime at which the wait gives
    /// up.
    /// </summary>
    private float timeStopWaitingforSync;

    public int currentlyWatching { get; private set; }

    /// <summary>
    /// Static, so the last logged setting carries across scene loads and only real changes get
    /// logged.
    /// </summary>
    private static int CurrentAAsetting;

    private void Awake()
    {
        instance = this;
        currentlyWatching = -1;
    }

    // Use this for initialization
    void Start()
    {
        CameraFollowGameObject = null;
        LastCameraLocation = Vector2.zero;

        // The 10-second grace period in Update is measured from here.
        TimeStarted = Time.fixedTime;
        activeWatching = true;

        // Might happen here
        currentlyWatching = -1;

        if (GameController.instance != null)
        {
            GameController.instance.CameraFollowID = -1;   // Start off, now follow an object
        }

        myCamera = GetComponent<Camera>();
        myVolume = GetComponent<Volume>();
        if (myVolume != null)
        {
            LogHandler.Log($"Volume handler found on camera. Setting its enabled to {PersistentData.ShipShieldGlow}");
            myVolume.enabled = PersistentData.ShipShieldGlow;
        }

        myUniCameraData = GetComponent<UniversalAdditionalCameraData>();
        LogHandler.Assert(myUniCameraData != null);

        LogHandler.Assert(myUniRenderPipelineAsset != null);

        // The stored preference wins over the PersistentData default when the key exists.
        int AAsetting = PlayerPrefs.GetInt("AntiAliasingSetting", PersistentData.AntiAliasingSetting);
        LogHandler.LogWarning($"Sertting AA to {AAsetting}");
        SettingsMenu.SetAA(AAsetting);
    }

    // Update is called once per frame
    void Update()
    {
        // With the view unlocked, nothing below runs: no following, no re-targeting and no
        // anti-aliasing updates.
        if (!GameController.LockShipView)
        {
            return;
        }

        // Make sure the we are actually watching the ship that is still alive
        if (currentlyWatching >= 0)
        {
            // If esme ship has died
            if (Ship.IsShipAlive(currentlyWatching) == false)
            {
                // The game just started from the main menu we might not be synced
                if (Time.fixedTime > (TimeStarted + 10))
                {
                    // The ship reads as dead but has not been marked killed, so wait up to 0.7 s
                    // for the state to arrive before switching.
                    if (SpaceObject.HasShipBeenKilled(currentlyWatching) == false)
                    {
                        LogHandler.LogWarning($"spectator Ship {currentlyWatching} {GameController.instance.PlayerNames[currentlyWatching]} is dead but alive in ActiveShips, waiting for sync. timeStopWaitingforSync:{timeStopWaitingforSync}" );
                        // Only the first frame of a wait sets the deadline; later frames reuse it
                        // until it is reset to zero.
                        if (timeStopWaitingforSync == 0)
                        {
                            timeStopWaitingforSync = Time.fixedTime + 0.7f;
                        }

                        // I am waiting for an update. Which doesn't appear to be coming. 
                        if (Time.fixedTime > timeStopWaitingforSync)
                        {
                            LogHandler.LogWarning($"spectator Our host is really not updated! switching cameras");
                            timeStopWaitingforSync = 0;
                            ChangeCamera(-1);
                        } // didn't see the update in tiem so now switch
                    } // game object exists
                    else
                    {
                        LogHandler.LogWarning($"Ship we were spectator {currentlyWatching} has died so finding another ship!");
                        timeStopWaitingforSync = 0;
                        ChangeCamera(-1);
                    }
                } // More than 10 seconds into the game
            } // Ship is not alive
            else
            {
                // The ship is alive again, so a sync wait that was running has ended.
                timeStopWaitingforSync = 0;
            }
        }

        // Checked again because the ChangeCamera calls above may have changed currentlyWatching.
        if (currentlyWatching >= 0)
        {
            SpaceObject spaceObject = GameController.instance.AllSpaceGameObjects[currentlyWatching];

            // May happen after the ship is gone.
            if (spaceObject != null)
            {
                GameObject shipObject = spaceObject.gameObject;
                // If the controller has changed me let me know.
                if (shipObject != CameraFollowGameObject)
                {
                    CameraFollowGameObject = shipObject;
                    LogHandler.Log($"Camera changed to currentlyWatching {currentlyWatching}");
                    // Cleared so the name block below reloads the label for the new ship.
                    spectatingPlayerName = null;
                }
            }

            if (string.IsNullOrEmpty(spectatingPlayerName))
            {
                UpdateSpectatingPlayerName();
            }
        }
        else
        {
            spectatingPlayerName = null;
        }

        myUniCameraData.renderPostProcessing = true;
        if (myVolume != null)
        {
            myVolume.enabled = PersistentData.ShipShieldGlow;
        }

        int AAsetting = PersistentData.AntiAliasingSetting;

        // AAsetting indexes the table directly, so it must stay within AntiAliasingLevel2MSAA's
        // length.
        int MSAAsetting = PersistentData.AntiAliasingLevel2MSAA[AAsetting];
        myUniRenderPipelineAsset.msaaSampleCount = MSAAsetting;

        if (AAsetting != CurrentAAsetting)
        {
            LogHandler.Log($"AA setting changed from {CurrentAAsetting} to {AAsetting}");
            CurrentAAsetting = AAsetting;
        }

        AntialiasingMode oldAA = myUniCameraData.antialiasing;
        switch (AAsetting)
        {
            case 0:
                myUniCameraData.antialiasing = AntialiasingMode.None;
                break;
            case 1:
                myUniCameraData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                break;


            // Settings of 2 and above use SMAA, with quality from the MSAA count: 4 gives Medium,
            // 2 gives Low and any other count gives High.
            default:
                myUniCameraData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;

                myUniCameraData.antialiasingQuality = (MSAAsetting == 4 ? AntialiasingQuality.Medium : (MSAAsetting == 2 ? AntialiasingQuality.Low : AntialiasingQuality.High));
                break;
        }

        if (oldAA != myUniCameraData.antialiasing)
        {
            LogHandler.LogWarning($"Changing Camera AA from {oldAA} to {MSAAsetting}");
        }

        if (UIHandler.InGame)
        {
            // Change the camera to match the player object
            if (CameraFollowGameObject != null)
            {
                LastCameraLocation = CameraFollowGameObject.transform.position;
                // Z is fixed at -10 so the camera stays in front of the 2D scene.
                transform.position = new Vector3(CameraFollowGameObject.transform.position.x, CameraFollowGameObject.transform.position.y, -10);
                if (!PersistentData.ScrollWheelUnlocked)
                {
                    myCamera.orthographicSize = GameParameters.ClientCameraLocation;
                }
            }

            // While a ship is only chosen and not yet taken over, pick another one if it dies.
            if ((activeWatching == false) && (Ship.IsShipAlive(currentlyWatching) == false))
            { // changed to inactive ship and selected ship died. Find another ship to ride.
                SpectateNewPlayer(true);
            }
        }
    }

    void UpdateSpectatingPlayerName()
    {
        if (currentlyWatching >= 0)
        {
            spectatingPlayerName = GameController.instance.PlayerNames[currentlyWatching];

            if (!string.IsNullOrEmpty(spectatingPlayerName))
            {
                LogHandler.Log("UpdateSpectatingPlayerName " + GameController.instance.PlayerNames[currentlyWatching]);
                UIHandler.instance.SpectatingButtonText.text = "Spectating: " + spectatingPlayerName;
            }
            else
            {
                if (!string.IsNullOrEmpty(UIHandler.instance.SpectatingButtonText.text))
                {
                    LogHandler.Log($"UpdateSpectatingPlayerName {currentlyWatching} name is null or empty");
                }

                UIHandler.instance.SpectatingButtonText.text = string.Empty;
            }
        }
        else
        {
            LogHandler.LogError("UpdateSpectatingPlayerName is negative!");
            UIHandler.instance.SpectatingButtonText.text = string.Empty;
        }
    }

    public void ToggleNameTags()
    {
        GetComponent<Camera>().LayerCullingToggle("Nametags");
    }

    /// <summary>
    /// Passing -1 (or any id that is not a player or AI ship) asks the method to choose a ship
    /// itself: the alive ship with the most kills, ties going to the one nearest the last camera
    /// position.
    /// </summary>
    public void ChangeCamera(int id, bool forceSwtich = false)
    {
        // This should be called in spectator mode! Called from GameController when the ship dies or when we die
        // This can also be called when id is -1,  -1 will cycle to most kills somewhere below
        // CHANGE. We can be spectator without a dead ship so lets make sure we have an id

        LogHandler.Assert(true, "Server called ChangeCamera");

        id = (Ship.IsShipPlayerOrAI(id) ? id : -1);

        LogHandler.Log($"ChangeCamera from {currentlyWatching} to {id}");

        // When switching to our own ship, that ship must be marked alive in ActiveShips first, or
        // the killed checks below would reject it.
        if (id == GameController.instance.PlayerShipID)
        {
            // So important that I set it to something 
            if (GameController.instance.ActiveShips == null)
            {
                GameController.instance.ActiveShips = new int[GameParameters.MaxShips];
            }

            GameController.instance.ActiveShips[id] = (int)SpaceObject.ObjectStates.OnServerAndAlive;    // Datatypes are problematic
            LogHandler.Log($"ChangeCamera to us and {id} setting active");
        }

        CameraFollowGameObject = null;

        // This selects an appropriate id if the one passed doesn't exist
        if ((id < 0) || SpaceObject.HasShipBeenKilled(id))
        {
            LogHandler.Log($"Invalid ship {id}, running the loop to find most kills");
            id = -1;

            // Let pick the ship with the most kills
            // the dead ship might have already been removed from the AllPlayerShip array
            int HighestKillCount = 0;
            for (int i = 0; i < GameParameters.MaxShips; i++)
            {
                if (Ship.IsShipAlive(i))
                {
                    HighestKillCount = Mathf.Max(HighestKillCount, GameController.instance.PlayerStats.PlayerKillsById[i]);
                }
            }

            LogHandler.Log($"HighestKillCount {HighestKillCount}");

            // Now see how many ships we have that have the highest kill count
            // If theres more than 1 then pick the closest ship of that set
            var HighestKillPlayerIds = new System.Collections.Generic.List<int>();
            for (int i = 0; i < GameParameters.MaxShips; i++)
            {
                if (Ship.IsShipAlive(i))
                {
                    if (GameController.instance.PlayerStats.PlayerKillsById[i] == HighestKillCount)
                    {
                        HighestKillPlayerIds.Add(i);
                    }
                }
            }

            LogHandler.Log($"HighestKillCount {HighestKillCount} from {HighestKillPlayerIds.Count} players");

            if (HighestKillPlayerIds.Count == 1)
            {
                id = HighestKillPlayerIds[0];
                LogHandler.Log($"switching camera from dead ship {currentlyWatching} to the best ship {id}");
            }
            else
            {
                // Ties, or an empty list, are broken by distance; closestId stays -1 if no
                // candidate has a GameObject.
                float closestDist = float.MaxValue;
                int closestId = -1;

                foreach (var testId in HighestKillPlayerIds)
                {
                    LogHandler.Assert(Ship.IsShipAlive(testId), "should have been alive");
                    GameObject checkGObject = GameController.instance.AllSpaceGameObjects[testId].gameObject;
                    if (checkGObject != null)
                    {
                        float distance = Vector2.Distance(checkGObject.transform.position, LastCameraLocation);
                        if (distance < closestDist)
                        {
                            closestDist = distance;
                            closestId = testId;
                        }
                    }
                }

                id = closestId;
                LogHandler.Log($"spectator switching camera from dead ship {currentlyWatching} to closest best ship {id}  distance {closestDist} from {LastCameraLocation}");
            }
        }

        // If no usable id then select the first ship we can find
        if ((id < 0) || SpaceObject.HasShipBeenKilled(id))
        {
            if (GameController.instance.ActiveShips != null)
            {
                // If the player died on a collision and our list hasn't caught up yet then just return
                if (!SpaceObject.HasShipBeenKilled(GameController.instance.PlayerShipID))
                {
                    LogHandler.LogWarning($"spectator Player SpaceObjectId {GameController.instance.PlayerShipID} pretending died in collision");
                    GameController.instance.ActiveShips[GameController.instance.PlayerShipID] = (int)SpaceObject.ObjectStates.OnServerButInactiveDueToCollision;
                }

                // Takes the lowest index marked OnServerAndAlive, or -1 if none.
                id = Array.IndexOf(GameController.instance.ActiveShips, (int)SpaceObject.ObjectStates.OnServerAndAlive);
                LogHandler.Log($"spectator switching camera from dead ship {currentlyWatching} to active ship {id}");
            }
            else
            {
                LogHandler.LogError("spectator No active ships to switch camera to!");
            }
        }

        if ((id < 0) || SpaceObject.HasShipBeenKilled(id))
        {
            if (GameController.instance.WinnerId < 0)
            {
                LogHandler.LogError($"spectator No ship found to move camera to. id {id}");
            }
            else
            {
                LogHandler.Log($"Game ovwer. Winner id {GameController.instance.WinnerId} and no ships to camera follow");
            }

            return;
        }
        else
        {
            // CameraFollowID is set even when the same ship is re-selected and the method then
            // returns early.
            GameController.instance.CameraFollowID = id;

            // forceSwtich lets SpectateNewPlayer re-run the switch for a ship already chosen by
            // NextPlayer.
            if (!forceSwtich && currentlyWatching == id)
            {
                LogHandler.LogWarning($"spectator Ignoring switch camera to same ship {id}");
                return;    // Same so ignore
            }

            currentlyWatching = id;

            var watchedObject = GameController.instance.AllSpaceGameObjects[currentlyWatching];
            if (watchedObject != null)
            {
                CameraFollowGameObject = watchedObject.gameObject;
                LogHandler.Log($"spectator camera changed to available ship {currentlyWatching}");
            }

            // Only watching another ship counts as spectating; going back to our own ship sends a
            // stop-spectating message for the previous target.
            if (id != GameController.instance.PlayerShipID)
            {
                // There is only 1 active camera and it is us and not another player
                // This also means that the player's camera is active and they are watching the ship
                GameController.instance.SpectatingId = currentlyWatching;

                // Client sends a spectator packet
                GameController.instance.TransmitSpectator(currentlyWatching, true);
                LogHandler.Log($"ChangeCamera: we are now spectator on {currentlyWatching}");

                UpdateSpectatingPlayerName();
            }
            else
            {
                if (GameController.instance.SpectatingId >= 0)
                {
                    GameController.instance.TransmitSpectator(GameController.instance.SpectatingId, false);
                    LogHandler.LogWarning($"ChangeCamera: We are not spectator since this is the player's ship, reseting SpectatingId from {GameController.instance.SpectatingId} to -1");
                    GameController.instance.SpectatingId = -1;
                }
            }
        }
    }

    public void SpectateNewPlayer(bool forward)
    {
        LogHandler.Log($"SpectateNewPlayer({forward})");

        // Since we have renamed the button to spectate and not cycle next player
        // we could use the alive, wait for next spawn paramter to cycle next player
        // if we could have spectate players that are alive as well
        if (GameController.instance.myPlayerAlive)
        {
            LogHandler.LogError($"Ignoring SpectateNewPlayer as we are alive! {GameController.instance.PlayerShipID} ");
            return; // Are we dead?
        }

        // We are dead. Changing the camera if we are already spectating
        NextPlayer(forward);

        // Switch to the new spectating camera
        // But this has to wait for the server to transfer control
        // If we are still spectating but the host is controlling it this will happen
        if (GameParameters.SpectateInstantSwitch)
        {
            ChangeCamera(currentlyWatching, true);
        }
        else
        {
            // Are we allowed to change cameras yet
            if (currentlyWatching != GameController.instance.CameraFollowID)
            {
                // Just update the name to who we will be spectating, no host control
                UIHandler.instance.SpectatingButtonText.text = "Spectate: " + GameController.instance.PlayerNames[currentlyWatching];
                // Marks the choice as not yet taken over, so Update re-picks if the chosen ship
                // dies before then.
                activeWatching = false;
            }
            else
            {
                UpdateSpectatingPlayerName();
                activeWatching = true;
            }
        }
    }

    // Switched to the new spectating camera
    public void SpectateToPlayerName()
    {
        if (!GameParameters.SpectateInstantSwitch)
        {
            ChangeCamera(currentlyWatching, true);
        }
    }

    string GetName(int id)
    {
        return (GameController.instance.PlayerNames[id]);
    }

    /// <summary>
    /// Returns sorted array of ALIVE ships
    /// </summary>
    /// <returns></returns>
    System.Collections.Generic.List<int> GetSortedActiveShipsIds()
    {
        // Includes every ship not marked killed, which may include our own ship; NextPlayer skips
        // that one.
        var ActiveShipIds = new System.Collections.Generic.List<int>(GameParameters.MaxShips);

        for (int i = 0; i < GameParameters.MaxShips; i++)
        {
            if (!SpaceObject.HasShipBeenKilled(i))
            {
                // Insert a sorted entry in the list for this ship
                ActiveShipIds.Add(i);
            }
        }

        // Sort without using sort
        bool swapped = true;

        // While we are allowed to chang I am allowed to iterate
        for (int i = 0; swapped && i <= (ActiveShipIds.Count - 2); i++)
        {
            // Disallow swapping lets see if it happens
            swapped = false;
            for (int j = 0; j <= (ActiveShipIds.Count - 2); j++)
            {
                string name1 = GetName(ActiveShipIds[j]);
                string name2 = GetName(ActiveShipIds[j + 1]);

                if (String.Compare(name1, name2) > 0)
                {
                    // Swap explicitly instead of a temporary string
                    int temp = ActiveShipIds[j + 1];
                    ActiveShipIds[j + 1] = ActiveShipIds[j];
                    ActiveShipIds[j] = temp;
                    swapped = true;
                }
            }
        }

        LogHandler.Log($"GetSortedActiveShipsIds found {ActiveShipIds.Count} ships");
        return ActiveShipIds;
    }

    /// <summary>
    /// Steps currentlyWatching to the next or previous entry in name order, wrapping at both ends.
    /// </summary>
    void NextPlayer(bool forward)
    {
        // Select next in the sorted list
        // Note this list will not have the names
        var sortedShipIds = GetSortedActiveShipsIds();

        // With no ship but our own left there is nothing to step to, so the watched ship stays.
        if (!sortedShipIds.Exists(id => id != GameController.instance.PlayerShipID))
        {
            return;
        }

        // Start in the list
        // Here the currentlyWatching may not be an alive ship
        // What we really want is to go to the ship with the lowest ID
        // to the next highest
        int index = sortedShipIds.IndexOf(currentlyWatching);

        // Look for the next ship
        do
        {
            // Move to the end of the list. The loop will force it to the start of the list incase its too large
            index += (forward ? 1 : -1);

            // If we are at the end of the list then loop back to the start of the list
            if (index >= sortedShipIds.Count)
            {
                index = 0;
            }
            else if (index < 0)
            {
                index = sortedShipIds.Count - 1;
            }
            // Keep going around checking for ships that are alive or that me as a spectator can't see
        } while ((SpaceObject.HasShipBeenKilled(currentlyWatching = sortedShipIds[index])) || (currentlyWatching == GameController.instance.PlayerShipID));
    }
}
