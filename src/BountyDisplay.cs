/*
 * Shows a bounty sheet for whichever ship the game controller currently marks as the bounty, and
 * on the server picks those bounties. Update polls GameController.instance.BountySpaceObjectId
 * every frame. When it changes to a ship id, Update fills in the name and icon and plays the sheet
 * animation forward. When it turns negative, Update plays the animation backward, first granting
 * the local ship a TriBlaster if the value is -2 and that ship is alive. Two pairs of
 * Starting/Started flags track the animator until each animation is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.Scripts;

public class BountyDisplay : MonoBehaviour
{
    public RawImage myIcon;
    public Image myIconMask;
    public TMP_Text BountyNameText;
    public GameObject BountyParentGameObject;
    public GameObject BountySheetGameObject;
    public GameObject ShipGameObject;
    public GameObject ShipNameGameObject;
    public Sprite BountySheetFinal;
    public Sprite BountySheetStart;

   
    private Image BountySheetImage;

    /// <summary>
    /// Set in Awake, so each new instance overwrites the previous one.
    /// </summary>
    static public BountyDisplay instance;

    /// <summary>
    /// Last bounty id seen from GameController; starting at -1 means a controller value of -1
    /// causes no change on the first frame.
    /// </summary>
    int BountySpaceObjectId;
    /// <summary>
    /// Each open or close first sets its Starting flag, then its Started flag once the animator has
    /// entered the sheet state.
    /// </summary>
    bool OpenAnimationStarting;
    bool OpenAnimationStarted;
    bool CloseAnimationStarted;
    bool CloseAnimationStarting;
    Animator BountySheetAnimator;

    #region Setup
    void Awake()
    {
        LogHandler.Log("Bounty Display Awake");
        instance = this;
        BountySpaceObjectId = -1;
        CloseAnimationStarted = false;
        CloseAnimationStarting = false;
        OpenAnimationStarted = false;
        OpenAnimationStarting = false;

        // Destroy only takes effect at the end of the frame, so the rest of Awake still runs here
        // and needs the serialized references set.
        if (GameParameters.bSubSystemBounty == false)
        {
            LogHandler.Log("Bounty Display shutting down");
            Destroy(gameObject);
        }

        BountyParentGameObject.SetActive(false);

        BountySheetImage = BountySheetGameObject.GetComponent<Image>();

        LogHandler.Assert(BountySheetImage != null, "Missing Bounty Image Object");

        // The start sprite stays until the open animation reaches Idle, when it is swapped for the
        // final one.
        BountySheetImage.sprite = BountySheetStart;
    }

    // Start is called before the first frame update
    void Start()
    {
        LogHandler.Log("Bounty Display start");

        LogHandler.Assert(BountySheetGameObject != null, "missing BountySheetGameObject ");
        BountySheetAnimator = BountySheetGameObject.GetComponent<Animator>();

        LogHandler.Assert(BountySheetAnimator != null, "missing BountySheetAnimator ");

        ShipNameGameObject.SetActive(true);
        ShipGameObject.SetActive(true);
    }
    #endregion

    #region Moment to moment
    // Update is called once per frame
    void Update()
    {
        // A trigger does not move the animator on the same frame, so this waits for "Bounty Sheet"
        // before watching for "Idle". Checking "Idle" at once would match the state from before
        // the animation began and end it early.
        if (CloseAnimationStarting == true)
        {
            if (BountySheetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Bounty Sheet") == true)
            {
                LogHandler.LogWarning($"Close Animation started");
                CloseAnimationStarted = true;
                CloseAnimationStarting = false;
            }
        }

        if (OpenAnimationStarting == true)
        {
            if (BountySheetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Bounty Sheet") == true)
            {
                LogHandler.LogWarning($"Open Animation started");
                OpenAnimationStarted = true;
                OpenAnimationStarting = false;
            }
        }

        if (OpenAnimationStarted == true)
        {
            if (BountySheetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") == true)
            {
                LogHandler.LogWarning($"Bounty sheet animation Open finished now");
                OpenAnimationStarted = false;
                BountySheetImage.sprite =  BountySheetFinal ;
                BountySheetImage.overrideSprite = BountySheetFinal;
                ShipNameGameObject.SetActive(true);
                ShipGameObject.SetActive(true);
            }
        }
        
        // Finishing a close hides the panel and clears the override so the next open starts from
        // the base sprite.
        if (CloseAnimationStarted == true)
        {
            if (BountySheetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") == true)
            {
                LogHandler.LogWarning($"Bounty sheet animation closed now");
                CloseAnimationStarted = false;
                BountyParentGameObject.SetActive(false);
                BountySheetImage.overrideSprite = null;
            }
        }

        // Any change starts an open or a close; for example 3 shows ship 3's sheet, then -2 closes
        // it and gives the reward.
        if (BountySpaceObjectId != GameController.instance.BountySpaceObjectId)
        {
            // new bounty assigned
            BountySpaceObjectId = GameController.instance.BountySpaceObjectId;
            LogHandler.LogWarning($"New bounty {BountySpaceObjectId}");

            // positive number being a player spaceObjectId indicates that element is a new bounty available
            // nothing wrong with super high negative numbers, Thos is just a note for myself that this is the convention
            if (BountySpaceObjectId >= 0)
            {
                // It is our bounty, so display its info.
                Ship theShipBounty = (Ship)GameController.instance.AllSpaceGameObjects[BountySpaceObjectId];

                // If the slot is empty the new id is still recorded, so nothing is shown until the
                // controller's id changes again.
                if (theShipBounty != null)
                {
                    LogHandler.Assert(theShipBounty.myType == SpaceObject.SpaceObjectType.Ship, $"Bounty is not a ship! {BountySpaceObjectId}");

                    if (theShipBounty.myType == SpaceObject.SpaceObjectType.Ship)
                    {
                        // PlayerNames and ShipDisplayInfos are indexed by the same id as
                        // AllSpaceGameObjects.
                        BountyNameText.text = GameController.instance.PlayerNames[BountySpaceObjectId];
                        UIHandler.CreateShipIcon(GameController.instance.ShipDisplayInfos[BountySpaceObjectId], myIcon, myIconMask);
  
   
                        BountyParentGameObject.SetActive(true);

                        // Direction 1 plays the sheet forward; the close path sets -1 to play the
                        // same clip in reverse.
                        BountySheetAnimator.SetFloat("Direction", 1);
                        BountySheetAnimator.SetTrigger("Run Trigger");
                        OpenAnimationStarting = true;
                        OpenAnimationStarted = false;
                    }
                }
            }
            else
            {
                LogHandler.LogWarning($"Bounty {(BountySpaceObjectId == -2 ? "Collected" : "Reset")} for  {BountySpaceObjectId} now {GameController.instance.BountySpaceObjectId}");

                BountySpaceObjectId = GameController.instance.BountySpaceObjectId;
                int myPlayerShipID = GameController.instance.PlayerShipID;
                Ship myShip = (Ship)GameController.instance.AllSpaceGameObjects[myPlayerShipID];

                // local player succesfully completed the bounty, so give reward
                if (BountySpaceObjectId == -2 && Ship.IsShipAlive(myPlayerShipID) == true)
                {
                    // For now just TriBlaster available as bounty reward
                    myShip.Buffs[GameParameters.ExtraBuffSlot] = Buff.BuffType.BuffTriBlaster;
                    // The reward overwrites whatever sat in the extra buff slot and switches the
                    // weapon. A stat increment is sent once per change to -2.
                    myShip.Weapon = Assets.Scripts.ObjectControlCommand.WeaponSelectedEnum.Triblaster;
                    myShip.myAS.PlayOneShot(SoundsLibrary.Instance.WeaponChangeSound, PersistentData.VolumeLevel);
                    LogHandler.LogWarning($"Ship {myPlayerShipID} killed bounty awarded buff {Buff.BuffType.BuffTriBlaster} ");
                    GameController.instance.SendRequestStatIncrmentToServer(StatisticHandler.StatisticEnums.BountyKills, 1);
                }

                // Closing begins from the final sprite with no override, so the reversed animation
                // starts from the filled-in sheet.
                BountySheetImage.overrideSprite = null;
                BountySheetImage.sprite = BountySheetFinal;
                BountySheetAnimator.SetFloat("Direction", -1);
                BountySheetAnimator.SetTrigger("Run Trigger");
                BountySheetAnimator.SetFloat("Direction", -1);
                CloseAnimationStarted = false;
                CloseAnimationStarting = true;
            }
            
        }
    }

    /// <summary>
    /// Server-side. Every bounty slot whose target is not alive and is not -2 gets a random live
    /// ship.
    /// </summary>
    public static void AssignBounties()
    {
        if (GameParameters.bSubSystemBounty == true)
        {
            // Server only, assigns bounty to anyone. Just checks if they are dead.
            LogHandler.Assert(GameController.instance.Bounties != null, "Bounties null");
            LogHandler.Assert(!GameController.GameIsClient, "Only assign bounties on server");

            GameController gc = GameController.instance;

            LogHandler.Assert(gc.Bounties != null, "Bounties null!");

            // Collects the indices 0 to MaxShips-1 of ships that are currently alive.
            List<int> LiveShips = new List<int>(GameParameters.MaxShips);

            for (int i = 0;  i < GameParameters.MaxShips; i++)
            {
                if (Ship.IsShipAlive(i) == true)
                {
                    LiveShips.Add(i);
                }
            }

            // With zero or one live ship, existing slots are left as they are.
            if (LiveShips.Count <= 1)
            {
                // not enough ships for bounty assignment to make sense
                return;
            }

            LogHandler.LogWarning($"Assigning Bounty for total {gc.Bounties.Length} from liveShips: {LiveShips.Count}");

            // The slot index i is used as the hunting ship's id, so its target must differ from i.
            for (int i = 0;  i < gc.Bounties.Length; i++)
            {
                if (Ship.IsShipAlive(gc.Bounties[i]) == false && gc.Bounties[i] != -2)
                {
                    int tries = 0;
                    // The loop draws at most six times, since tries++ < 5 passes for tries 0
                    // through 4. For example, with live ships {2, 5}, slot 2 picks itself on each
                    // draw with chance 1/2.
                    do
                    {
                        gc.Bounties[i] = LiveShips[UnityEngine.Random.Range(0, LiveShips.Count)];
                        if (gc.Bounties[i] != i) // don't let assign to itself
                        {
                            break;
                        }
                    }
                    while (tries++ < 5);

                    // If every draw landed on its own index, the slot is set to -1 instead of
                    // targeting itself.
                    if (gc.Bounties[i] == i)
                    {
                        LogHandler.LogError("Tried to assign bounty to the same player");
                        gc.Bounties[i] = -1;
                    }
                }
            }
        }
    }

    #endregion
}
