/*
 * Turns keyboard and gamepad input into ship control commands and admin debug commands for the
 * game client. Awake builds the shared static InputMap, follows device changes and restores the
 * saved control scheme. Each Update returns early until a keyboard exists and any pause set by
 * PauseInput has run out. It then handles menu, pause and nametag actions, the admin Ctrl+Alt
 * command chain and numpad buff codes, and weapon and buff slot selection. Movement and firing are
 * read by ReadInput at most once per GameParameters.TimeBetweenInputCheck, and only on frames
 * where no admin command or first buff digit was handled.
 */
using Assets.Scripts;
using Byn.Awrtc.Unity;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

internal class InputHandler : MonoBehaviour
{
    /// <summary>
    /// Gates only ReadInput and is set through EnableInput; menu, debug and weapon or buff slot
    /// handling in Update ignore it.
    /// </summary>
    bool InputEnabled = true;
    /// <summary>
    /// Static and built in Awake, so every use of InputHandler.InputMap before an InputHandler has
    /// woken finds it null.
    /// </summary>
    public static InputMap InputMap;
    /// <summary>
    /// Time.fixedTime at which ReadInput may run next; 0 lets the first eligible frame read at
    /// once.
    /// </summary>
    private float TimeOfNextInputCheck;
    /// <summary>
    /// Thrust and boost from the previous ReadInput pass, so one more command goes out on the pass
    /// after they are released.
    /// </summary>
    private bool PreviousThrust;
    private bool PreviousBoost;
    /// <summary>
    /// First numpad digit of a two-digit admin buff code, or a value below Key.Numpad0 when no
    /// digit is pending.
    /// </summary>
    private Key CurrentBuffKey;
    /// <summary>
    /// Time.time of the first buff digit; a second digit must come within one second of it, and
    /// BuffKeyFinish resets it to 0.
    /// </summary>
    private float LastKeyPressedTime;

    /// <summary>
    /// Set in Awake to the last InputHandler to wake.
    /// </summary>
    public static InputHandler instance;
    /// <summary>
    /// Reads the scheme from PersistentData, and on assignment also limits InputMap to bindings in
    /// the matching group and saves the scheme.
    /// </summary>
    public DefaultNamespace.InputScheme SelectedInputScheme
    {
        get
        {
            return PersistentData.SelectedControlScheme;
        }
        set
        {
            PersistentData.SelectedControlScheme = value;
            // The binding group name is the enum value's name plus "Scheme", so a value named X
            // only enables bindings in the group XScheme.
            InputMap.bindingMask = new InputBinding { groups = value + "Scheme" };
            // Stored as an int under the key "SelectedControlScheme", the same key Awake reads on
            // the next start.
            PlayerPrefs.SetInt(nameof(PersistentData.SelectedControlScheme), (int)PersistentData.SelectedControlScheme);
        }
    }

    private void Awake()
    {
        LogHandler.Log("InputHandler Awake");
        instance = this;
        // Devices are copied in here and again on every device change, so the map only sees
        // devices present at the last change.
        InputMap = new InputMap { devices = InputSystem.devices };
        InputSystem.onDeviceChange += (o, e) => InputMap.devices = InputSystem.devices;

        // With no saved value the current scheme is assigned to itself, which still applies the
        // binding mask and writes the key.
        if (PlayerPrefs.HasKey(nameof(PersistentData.SelectedControlScheme)))
        {
            SelectedInputScheme = (DefaultNamespace.InputScheme)PlayerPrefs.GetInt(nameof(PersistentData.SelectedControlScheme));
        }
        else
        {
            SelectedInputScheme = PersistentData.SelectedControlScheme;
        }

        // Both the whole map and the UI map are enabled after the binding mask is set by the
        // scheme assignment above.
        InputMap.Enable();
        InputMap.UI.Enable();

        TimeOfNextInputCheck = 0.0f;
    }

    /// <summary>
    /// Static, so a pause set through PauseInput holds for every InputHandler; 0 lets input through
    /// from the start.
    /// </summary>
    static float TimeToAllowInput = 0.0f;
    /// <summary>
    /// Blocks all of Update, menu actions included, until Time.fixedTime reaches the target; at
    /// fixedTime 10, PauseInput() allows input again from 11.
    /// </summary>
    public static void PauseInput(float time = 1.0f)
    {
        LogHandler.Log($"Pausing input until {Time.fixedTime + time}");
        TimeToAllowInput = Time.fixedTime + time;
    }

    /// <summary>
    /// Needs only Alt+End, but Update checks it inside the admin branch, so non-admins cannot stop
    /// a game this way.
    /// </summary>
    public static bool IsStopGamePressed()
    {
        return AltKeyPressed() && Keyboard.current?.endKey.wasPressedThisFrame == true;
    }

    public static bool IsStopServerPressed()
    {
        // Ctrl+Alt+End for an admin; the End press is still required even when the modifiers
        // match.
        return DebugModifiersPressed() && Keyboard.current?.endKey.wasPressedThisFrame == true;
    }

    /// <summary>
    /// The modifier set for all admin debug keys: both Alt and Ctrl held, and
    /// PersistentData.IsPlayerAdmin true.
    /// </summary>
    public static bool DebugModifiersPressed()
    {
        return AltKeyPressed() && CtrlKeyPressed() && PersistentData.IsPlayerAdmin;
    }
    public static bool AltKeyPressed()
    {
        // Null-conditional with == true so a missing keyboard reads as not pressed.
        return Keyboard.current?.altKey.isPressed == true;
    }
    public static bool CtrlKeyPressed()
    {
        return Keyboard.current?.ctrlKey.isPressed == true;
    }



    /// <summary>
    /// Cached because GameObject.Find returns only active objects; once the U command hides them,
    /// only these fields can show them again.
    /// </summary>
    GameObject UICanvas;
    GameObject IngameDebugConsole;
    private void Update()
    {
        // Without a keyboard nothing in Update runs, gamepad actions included.
        if (null == Keyboard.current || Time.fixedTime < TimeToAllowInput)
        {

            return;//not any input yet
        }

        // In a game the same keys are the X mode command below.
        if (DebugModifiersPressed() && Keyboard.current.xKey.wasPressedThisFrame && (!UIHandler.InGame || GameController.instance == null))
        {
            LogHandler.Log(" X debug pressed");
            OpenInFileBrowser.Test();
        }
        // In menus or with no GameController the only action is Back, which opens the home page,
        // and nothing after this runs.
        if (!UIHandler.InGame || GameController.instance == null)
        {
            if (InputMap.UI.Back.triggered)
            {
                NavbarHandler.instance.OpenHomePage();
            }
            return;
        }


        if (DebugModifiersPressed() && Keyboard.current.hKey.wasPressedThisFrame)
        {
            GameController.DisplayHealth = !GameController.DisplayHealth; //set via occ from server
            Debug.LogWarning($"Display Health requested now {GameController.DisplayHealth}");
        }

        if (InputMap.Ship.ToggleNametags.triggered)
        {
            CameraFollow.instance.ToggleNameTags();
        }
        if (InputMap.Ship.Pause.triggered)
        {
            // While broadcast text input was recently active, the pause action is ignored so
            // typing does not toggle pause.
            if (!BroadcastInput.IsBroadcastInputActiveRecently)
            {
                UIHandler.instance.TogglePause();
            }
        }

        // Set true when an admin command handles this frame, so ReadInput is skipped; the final
        // else clears it when no command matched.
        bool SkipRead = false;
        if (PersistentData.IsPlayerAdmin)
        {
            SkipRead = true;
            // The else-if chain runs at most one admin command per frame, checked in this order.
            if (DebugModifiersPressed() && Keyboard.current.lKey.wasPressedThisFrame)
            {
                if (GameController.instance != null && GameController.instance.gameObject != null)
                {
                    LogHandler.LogWarning(" Send log requested");
                    LogHandler.SendLogToserver();
                }
                else
                {
                    PersistentData.ErrorMessageForMenu = "Connect to a server to send logs. start a game";
                    UIHandler.instance.ActivateMenuError();
                    LogHandler.LogError("Must be connected to a server to send logs. start a game");
                }
            }
            else if (DebugModifiersPressed() && Keyboard.current.uKey.wasPressedThisFrame)
            {


                if (UIHandler.InGame)
                {
                    UIHandler.UiActive = !UIHandler.UiActive;
                    LogHandler.LogWarning($"UICanvas set {UIHandler.UiActive}");

                    // Looked up once and then reused; a failed lookup is logged and tried again on
                    // the next U press.
                    UICanvas = UICanvas == null ? GameObject.Find("UICanvas") : UICanvas;
                    if (UICanvas == null)
                    {
                        LogHandler.LogError("Can't find UICanvas");
                    }
                    else
                    {
                        UICanvas.SetActive(UIHandler.UiActive); //close ingame UI canvas
                    }
                    IngameDebugConsole = IngameDebugConsole == null ? GameObject.Find("IngameDebugConsole") : IngameDebugConsole;
                    if (IngameDebugConsole == null)
                    {
                        LogHandler.LogError("Can't find IngameDebugConsole");

                    }
                    else
                    {
                        IngameDebugConsole.SetActive(UIHandler.UiActive);
                    }
                }
                else
                {
                    LogHandler.LogError("UICanvas control work only in game not in menu");
                }

            }

            else if (DebugModifiersPressed() && Keyboard.current.wKey.wasPressedThisFrame)
            {

                // W needs a started game and a ship ID of 0 or more, because the commands below
                // address the player's ship.
                if (GameController.instance.InPregame ||
                    GameController.instance.PlayerShipID < 0)
                {
                    LogHandler.LogError("Unable to use W cmd, try again");
                }
                else
                {
                    ObjectControlCommand occ;

                    // W sends sync bubble off, a cloak drop unless one is slotted, god mode, sync
                    // bubble off again, unlocks scroll and view, and shows health.
                    occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestSyncBubbleOff);
                    GameController.instance.TransmitOcc2Server(occ);

                    if (!Buff.IsBuffSlotted(GameController.instance.PlayerShipID, Buff.BuffType.BuffCloak))
                    {
                        Vector2 here = GameController.instance.AllSpaceGameObjects[GameController.instance.PlayerShipID].GetPosition();

                        // Buff drop message format is U:buffType,x,y with the buff type as its int
                        // value and the ship's current position.
                        string msg = $"U:{(int)Buff.BuffType.BuffCloak},{here.x},{here.y}";

                        GameController.instance.TransmitString(msg);
                        LogHandler.LogWarning($" Requesting drop buff msg: {msg}");
                    }

                    LogHandler.LogWarning($"God mode requested");

                    occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestGodMode);
                    GameController.instance.TransmitOcc2Server(occ);
                    PersistentData.ScrollWheelUnlocked = true;

                    LogHandler.LogWarning($"Scroll wheel unlocked {PersistentData.ScrollWheelUnlocked}");

                    GameController.LockShipView = false;
                    LogHandler.LogWarning($"LockShipView now {GameController.LockShipView} ");

                    occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestSyncBubbleOff);
                    GameController.instance.TransmitOcc2Server(occ);

                    GameController.DisplayHealth = true;
                    Debug.LogWarning($"Display Health requested now {GameController.DisplayHealth}");
                }
            }
            else if (DebugModifiersPressed() && Keyboard.current.zKey.wasPressedThisFrame)
            {
                // Only flips the local flag; the sync bubble off request is still sent to the
                // server.
                GameController.LockShipView = !GameController.LockShipView; //every client no need for server
                LogHandler.LogWarning($"LockShipView now {GameController.LockShipView} ");

                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestSyncBubbleOff);
                GameController.instance.TransmitOcc2Server(occ);
            }
            else if (DebugModifiersPressed() && Keyboard.current.sKey.wasPressedThisFrame)
            {
                PersistentData.ScrollWheelUnlocked = true;
                LogHandler.LogWarning($"Scroll wheel unlocked {PersistentData.ScrollWheelUnlocked}");
            }
            else if (DebugModifiersPressed() && Keyboard.current.digit1Key.wasPressedThisFrame)
            {
                if (GameController.instance.PlayerShipID >= 0)
                {
                    var CurrentShip = GameController.instance.AllSpaceGameObjects[GameController.instance.PlayerShipID];
                    if (CurrentShip != null)
                    {
                        if (PlaceZones.instance.redZone != null)
                        {
                            // Places the ship on the red zone's x plus its x scale and at y 0;
                            // nothing happens without a live ship ID, a ship object or a red zone.
                            CurrentShip.SetPosition(
                                new Vector2(PlaceZones.instance.redZone.transform.position.x +
                                PlaceZones.instance.redZone.transform.localScale.x
                                , 0));
                        }

                    }
                }
            }
            else if (DebugModifiersPressed() && Keyboard.current.digit2Key.wasPressedThisFrame)
            {
                LogHandler.Log(" F2 Centering all ships");
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.CenterAllShps);
                GameController.instance.TransmitOcc2Server(occ);
            }
            else if (DebugModifiersPressed() && Keyboard.current.digit3Key.wasPressedThisFrame)
            {
                LogHandler.Log(" 3 Toggle AI");
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.ToggleAI);
                GameController.instance.TransmitOcc2Server(occ);
            }
            else if (DebugModifiersPressed() && Keyboard.current.digit4Key.wasPressedThisFrame)
            {
                LogHandler.Log(" 4 Toggle AI Pacifist");
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.ToggleAIPacifist);
                GameController.instance.TransmitOcc2Server(occ);

            }
            else if (DebugModifiersPressed() && Keyboard.current.digit5Key.wasPressedThisFrame)
            {
                Debug.LogError(" Create Crystal on client not currently implemented. go kill an asteroid instead");
            }
            else if (DebugModifiersPressed() && Keyboard.current.digit6Key.wasPressedThisFrame)
            {
                GameController.instance.GotoFreighter();
            }
            else if (DebugModifiersPressed() && Keyboard.current.digit7Key.wasPressedThisFrame)
            {
                LogHandler.Log("Request Freighter spawn");
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestFreighterSpawn);
                GameController.instance.TransmitOcc2Server(occ);
            }
            else if (DebugModifiersPressed() && Keyboard.current.digit8Key.wasPressedThisFrame)
            {
                // Only with the bounty subsystem on: jumps to 10 units below and left of an
                // existing bounty, otherwise asks the server to start one.
                int bountyId = GameController.instance.BountySpaceObjectId;
                if (GameParameters.bSubSystemBounty)
                {
                    if (bountyId >= 0)
                    {
                        LogHandler.LogWarning($"Client jumping to bounty");
                        SpaceObject bounty = GameController.instance.AllSpaceGameObjects[bountyId];

                        GameController.instance.AllSpaceGameObjects[GameController.instance.PlayerShipID].SetPosition(bounty.GetPosition() - new Vector2(10.0f, 10.0f));
                    }
                    else
                    {
                        LogHandler.LogWarning($"Client requesting bounty to start");
                        GameController.instance.RequestBountyStart();
                    }

                }

            }
            else if (DebugModifiersPressed() && Keyboard.current.digit9Key.wasPressedThisFrame)
            {
                if (GameParameters.bSubSystemBounty)
                {
                    LogHandler.LogWarning($"Client requesting bounty to reset");
                    GameController.instance.RequestBountyReset();
                }
            }
            else if (DebugModifiersPressed() && Keyboard.current.rKey.wasPressedThisFrame)
            {
                LogHandler.Log(" R Force Random Client mode");
                // Local random control: ReadInput replaces the player's inputs with random ones
                // while this is set.
                GameController.ClientAutoMode = !GameController.ClientAutoMode; //client side force mode only
            }
            else if (DebugModifiersPressed() && Keyboard.current.oKey.wasPressedThisFrame) //current implementation is toggle
            {
                LogHandler.LogWarning($"God mode requested");

                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestGodMode);
                GameController.instance.TransmitOcc2Server(occ);
            }
            else if (DebugModifiersPressed() && Keyboard.current.kKey.wasPressedThisFrame)
            {
                LogHandler.LogWarning($"Kill me requested");

                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestKillMe);
                GameController.instance.TransmitOcc2Server(occ);
            }
            else if (DebugModifiersPressed() && Keyboard.current.dKey.wasPressedThisFrame)
            {
                LogHandler.LogWarning($"Doom Mode requested");

                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestDoomMode);
                GameController.instance.TransmitOcc2Server(occ);

            }
            else if (DebugModifiersPressed() && Keyboard.current.pKey.wasPressedThisFrame)
            {
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestPauseGameToggle);
                GameController.instance.TransmitOcc2Server(occ);
                // Logs the current GameController.PauseGame value; the toggle itself is only
                // requested from the server here.
                LogHandler.LogWarning($"Pause Game toggle requested to {GameController.PauseGame}");
            }
            else if (DebugModifiersPressed() && Keyboard.current.xKey.wasPressedThisFrame)
            {
                LogHandler.LogError($"X mode requested. God and Random");
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.RequestGodMode);
                GameController.instance.TransmitOcc2Server(occ);

                GameController.ClientAutoMode = !GameController.ClientAutoMode;
            }
            else if (IsStopGamePressed())
            {
                LogHandler.LogError(Time.fixedTime + " alt-end pressed stopping current game via server");
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.StopCurrentGame);
                GameController.instance.TransmitOcc2Server(occ);
            }
            else if (DebugModifiersPressed() && Keyboard.current.bKey.wasPressedThisFrame)
            {
                GameController.instance.OpenBroadcastInput();
            }
            else if (DebugModifiersPressed() && Keyboard.current.tKey.wasPressedThisFrame)
            {
                LogHandler.LogWarning("Requested WebRTC Disconnect!");
                WebRTCclass.RequestDisconnect = true;
            }

            else
            {
                SkipRead = false;

            }


            // Admin buff codes: a numpad digit, optionally followed within one second by a second
            // digit, picks the Buff.BuffType to drop.
            bool buffKeyFinished = false;
            // Indexes 10 and 11 wrap back to Numpad0 and Numpad1 through i % 10, so those keys are
            // tested twice, as codes 10 and 11 as well.
            for (int i = 0; i < 12; i++)
            {
                Key numpadKey = (Key)((i % 10) + (int)Key.Numpad0);
                // A first digit is stored and ends the loop, and it skips ReadInput this frame.
                if (DebugModifiersPressed() && Keyboard.current[numpadKey].wasPressedThisFrame)
                {
                    if (Time.time - LastKeyPressedTime < 1.0f && CurrentBuffKey >= Key.Numpad0 && CurrentBuffKey <= Key.Numpad9)
                    {

                        // fullKey joins the pending digit and this one, so 1 then 1 gives 11; it
                        // only equals i for 00 to 09, 10 and 11, and other pairs are ignored.
                        int fullKey = (((int)CurrentBuffKey - (int)Key.Numpad0) * 10) + (i % 10);
                        if (i == fullKey)//extra check is annoying, yet, throttling buff charges
                        {
                            buffKeyFinished = true;
                            BuffKeyFinish(fullKey);
                        }
                    }
                    else
                    {
                        CurrentBuffKey = (Key)((i % 10) + (int)Key.Numpad0);
                        LastKeyPressedTime = Time.time;
                        SkipRead = true;
                        break;
                    }


                }


            }
            // If no second digit completes within one second, the pending digit alone becomes the
            // code, so 3 then a pause gives 3.
            if (!buffKeyFinished)
            {
                if (Time.time - LastKeyPressedTime > 1.0f && CurrentBuffKey >= Key.Numpad0 && CurrentBuffKey <= Key.Numpad9)
                {
                    int fullKey = ((int)CurrentBuffKey - (int)Key.Numpad0);
                    BuffKeyFinish(fullKey);
                }
            }
        }//admin only

        // Weapon and buff slot selection run only while the player's ship is alive and work by
        // clicking the matching UI button.
        if (Ship.IsShipAlive(GameController.instance.PlayerShipID))
        {
            Ship myShip = GameController.instance.AllSpaceGameObjects[GameController.instance.PlayerShipID] as Ship;

            if (InputMap.Ship.SelectWeapon.triggered)
            {
                float weaponAxis = InputMap.Ship.SelectWeapon.ReadValue<float>();
                // The axis picks button 2 above 0.5 and button 1 below -0.5; values in between do
                // nothing.
                if (weaponAxis > 0.5f)
                {
                    WeaponUIManager.instances[2].OnPointerClick(null);

                }
                else if (weaponAxis < -0.5f)
                {
                    WeaponUIManager.instances[1].OnPointerClick(null);

                }
            }
            else if (InputMap.Ship.SwitchWeapon.triggered)
            {
                // Alternates buttons: a weapon whose int value is 1 clicks button 2, and 2 clicks
                // button 1.
                WeaponUIManager.instances[((int)myShip.Weapon % 2) + 1].OnPointerClick(null);

            }


            // Left picks slot 0, up slot 1, right slot 2; down and small tilts pick nothing.
            Vector2 buffSlotAxis = InputMap.Ship.SelectBuffSlot.ReadValue<Vector2>();
            if (InputMap.Ship.SelectBuffSlot.triggered)
            {
                if (buffSlotAxis.x < -0.5f)
                {
                    BuffUIManager.instances[0].OnPointerClick(null);
                }
                else if (buffSlotAxis.y > 0.5f)
                {
                    BuffUIManager.instances[1].OnPointerClick(null);
                }
                else if (buffSlotAxis.x > 0.5f)
                {
                    BuffUIManager.instances[2].OnPointerClick(null);
                }

            }



        }

        // ReadInput runs at most once per GameParameters.TimeBetweenInputCheck of fixed time, and
        // never on a frame that handled an admin command.
        if (!SkipRead && Time.fixedTime >= TimeOfNextInputCheck)
        {
            TimeOfNextInputCheck = Time.fixedTime + GameParameters.TimeBetweenInputCheck;
            ReadInput();
        }
    }

    /// <summary>
    /// Clears the pending digit first so the timeout check in Update cannot send the same code
    /// again. The drop goes 7 to 12 units (whole numbers) right and up of the followed camera
    /// target, or is logged as not possible when nothing is followed.
    /// </summary>
    private void BuffKeyFinish(int fullKey)
    {
        LastKeyPressedTime = 0.0f;

        // Key 0 is below Key.Numpad0, so the pending-digit range checks in Update fail until a new
        // digit is pressed.
        CurrentBuffKey = 0;

        if (GameController.instance.CameraFollowID >= 0)
        {
            Vector2 here = GameController.instance.AllSpaceGameObjects[GameController.instance.CameraFollowID].GetPosition();

            string msg = $"U:{fullKey},{here.x + UnityEngine.Random.Range(7, 12)},{here.y + UnityEngine.Random.Range(7, 12)}";

            GameController.instance.TransmitString(msg);
            LogHandler.LogWarning($" Requesting drop buff {(Buff.BuffType)fullKey} msg: {msg}");
        }
        else
        {
            LogHandler.LogWarning($" Unable to drop buff {(Buff.BuffType)fullKey} ");
        }
    }

    /// <summary>
    /// Exits without a command when there are no space objects, the player's ship is dead or the
    /// game is over.
    /// </summary>
    private void ReadInput()
    {
        int myShipID = GameController.instance.PlayerShipID;

        var AllSpaceGameObjects = GameController.instance.AllSpaceGameObjects;

        if (AllSpaceGameObjects == null)
        {
            return;
        }
        if (!Ship.IsShipAlive(myShipID))
        {
            return;
        }

        if (GameController.instance.gameOver)
        {
            return;
        }
        bool thrust = false;
        bool reverseThrust = false;
        bool rotateLeft = false;
        bool rotateRight = false;
        bool weaponFire = false;
        bool useBoost = false;

        Ship myShip = AllSpaceGameObjects[myShipID] as Ship;
        // All inputs stay false until the game has started and EnableInput has not turned input
        // off.
        if (true == GameController.instance.GameStarted && InputEnabled)
        {

            float rotateAxis = InputMap.Ship.Rotate.ReadValue<float>();
            float thrustAxis = InputMap.Ship.Thrust.ReadValue<float>();

            // Axes count only past ±0.5: Thrust 0.7 gives thrust and -0.7 reverse thrust; Rotate
            // -0.7 rotates left.
            thrust = thrustAxis >= 0.5f;
            reverseThrust = thrustAxis <= -0.5f;

            rotateLeft = rotateAxis <= -0.5f;
            rotateRight = rotateAxis >= 0.5f;

            weaponFire = InputMap.Ship.Fire.ReadValue<float>() > 0;
            useBoost = InputMap.Ship.Boost.ReadValue<float>() > 0;

            if (GameController.ClientAutoMode)
            {
                // Random mode fires about 75% of passes, thrusts 50%, reverses 10%, turns left
                // 15%, and turns right 20% of the rest.
                weaponFire = UnityEngine.Random.value < 0.75;
                thrust = UnityEngine.Random.value < 0.5;
                reverseThrust = UnityEngine.Random.value < 0.1;
                rotateLeft = UnityEngine.Random.value < 0.15;
                rotateRight = !rotateLeft && UnityEngine.Random.value < 0.2;

            }

            if (weaponFire)
            {
                // Fire survives only with energy left and once the ship's TimeForNextFire has
                // passed on the unscaled clock.
                weaponFire = myShip.GetEnergy() > 0
                && Time.unscaledTime >= myShip.TimeForNextFire;
            }





            ObjectControlCommand.ThrusterStateEnum thrustState = thrust ? ObjectControlCommand.ThrusterStateEnum.ThrustersOn : ObjectControlCommand.ThrusterStateEnum.ThrustersOff;

            //if thruster state changed
            if ((thrust | reverseThrust | rotateRight | rotateLeft | weaponFire | PreviousThrust) | useBoost | PreviousBoost)
            {
                ObjectControlCommand occ = new ObjectControlCommand(myShipID, null, thrustState, reverseThrust, rotateRight, rotateLeft, weaponFire, useBoost);

                // The movement command goes to GameController.HandleOcc, while firing is also sent
                // on its own to the server below.
                GameController.instance.HandleOcc(occ);

            }
            if (weaponFire)
            {
                ObjectControlCommand occ = new ObjectControlCommand(GameController.instance.PlayerShipID, ObjectControlCommand.eCommand.FireOnly);
                GameController.instance.TransmitOcc2Server(occ);
            }

            // Stored only when the game has started and input is enabled, as this block is skipped
            // otherwise.
            PreviousThrust = thrust;
            PreviousBoost = useBoost;

        }//game started
    }

    /// <summary>
    /// Turns off only the movement and firing read in ReadInput; every other Update action keeps
    /// working.
    /// </summary>
    public void EnableInput(bool enabled = true)
    {
        InputEnabled = enabled;
    }
}
