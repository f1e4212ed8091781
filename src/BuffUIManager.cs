/*
 * Drives one of three HUD buff slot icons for the space object the camera follows. In a running
 * game, each frame it reads the buff carried in its slot, shows or hides the icon, and fills the
 * name, description and sprite from arrays indexed by the buff type. It also highlights the box of
 * the ship's next buff slot. A tooltip is forced open for a fixed time on pickup, and hovering or
 * clicking opens it too; a shared static array lets any slot close every slot's tooltip before
 * opening its own. Slot 0 also periodically keeps the ship's and its clone's zone filter objects
 * in step with whether the red zone buff is slotted.
 */
using Assets.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuffUIManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    Image ImageComponent;
    Image BoxImageComponent;

    /// <summary>
    /// Registry of slot components indexed by MySlot and filled in Awake, so MySlot must be set in
    /// the editor to 0, 1 or 2.
    /// </summary>
    public static readonly BuffUIManager[] instances = new BuffUIManager[3];
    public int MySlot;

    /// <summary>
    /// BuffSprites, BuffNames and BuffDescriptions are indexed by the integer value of
    /// Buff.BuffType, so each needs an entry for every buff type that can be carried.
    /// </summary>
    public Sprite[] BuffSprites;
    public string[] BuffNames;
    public string[] BuffDescriptions;
    /// <summary>
    /// BoxImages[0] is the plain slot box; BoxImages[1] is applied as an override sprite to mark
    /// the slot equal to the ship's NextBuffSlot.
    /// </summary>
    public Sprite[] BoxImages;
    public GameObject Tooltip;
    /// <summary>
    /// Shared by all slot instances: Start stores each slot's Tooltip at its MySlot index, and
    /// CloseAllToolTips walks the whole array.
    /// </summary>
    static GameObject[] ToolTips;

    public TextMeshProUGUI BuffNameText;
    public TextMeshProUGUI BuffDescriptionText;

    public RectTransform EnergyBar;
    public RectTransform ViewportEnergyBar;
    public BuffInventoryHandler buffInventoryHandler;
    GameObject RedZoneFilter;

    /// <summary>
    /// Slots track whatever object the camera follows, which is not necessarily the player's ship.
    /// </summary>
    private int _spaceObjectId
    {
        get { return GameController.instance.CameraFollowID; }
    }

    /// <summary>
    /// Null when the camera follows nothing, meaning a negative id; otherwise the followed object
    /// is cast to Ship.
    /// </summary>
    private Ship _myShip
    {
        get
        {
            if (_spaceObjectId < 0)
                return null;

            return (Ship)GameController.instance.AllSpaceGameObjects[_spaceObjectId];
        }
    }

    float TimeNextZoneCheck;
    /// <summary>
    /// Fixed-time deadline for closing a forced tooltip. float.MaxValue means no forced display is
    /// pending, and OnPointerExit checks for that value before letting a hover close tooltips.
    /// </summary>
    float TimeToStopTooltipDisplay;
    Buff.BuffType PreviousBuff;
    Buff.BuffType CurrentDisplayedBuff;
    /// <summary>
    /// Last NextBuffSlot value seen from the ship; the box highlight is redrawn only when this
    /// differs from the current value.
    /// </summary>
    int PreviousNextBuffSlot;

    void Awake()
    {
        ToolTips = new GameObject[3];
        instances[MySlot] = this;
        ImageComponent = GetComponent<Image>();
        ImageComponent.sprite = null;
        ImageComponent.enabled = false;
        BoxImageComponent = transform.parent.GetComponent<Image>();
        if (BoxImageComponent == null)
        {
            LogHandler.LogError("Missing box image component for " + MySlot);
        }
        BoxImageComponent.sprite = BoxImages[0];
        // Initially only slot 0 shows the next-slot highlight.
        BoxImageComponent.overrideSprite = (MySlot == 0) ? BoxImages[1] : null;
        PreviousNextBuffSlot = -1;

        if (Tooltip == null)
        {
            LogHandler.LogError("Invalid tooltip on BUff");
        }
        else
        {
            Tooltip.SetActive(false);
        }
        TimeToStopTooltipDisplay = 0;
        TimeNextZoneCheck = 0.0f;
        TimeToStopTooltipDisplay = float.MaxValue;
        PreviousBuff = Buff.BuffType.none;
        CurrentDisplayedBuff = Buff.BuffType.none;
        PreviousBuff = Buff.BuffType.none;
        LogHandler.Assert(buffInventoryHandler != null, "buffInventoryHandler slot " + MySlot + " is null. Set it in editor");
    }

    /// <summary>
    /// Registration happens in Start because every Awake assigns a new ToolTips array. Entries
    /// stored during Awake could be lost when a later slot's Awake runs.
    /// </summary>
    void Start()
    {
        ToolTips[MySlot] = Tooltip;
    }

    // Update is called once per frame
    void Update()
    {
        // Runs only once a game has started, is out of pregame and has a player ship.
        if (GameController.instance.GameStarted && GameController.instance.InPregame == false && GameController.instance.PlayerShipID > -1)
        {
            ManageBuffUI();
            // The zone check is throttled to one per GameParameters.TimeBetweenZoneChecks. Setting
            // TimeNextZoneCheck to 0 elsewhere forces a check on the next frame.
            if (Time.fixedTime >= TimeNextZoneCheck)
            {
                TimeNextZoneCheck = Time.fixedTime + GameParameters.TimeBetweenZoneChecks;
                // Only slot 0 performs the red zone sync, so it runs once per check rather than
                // once per slot.
                if (MySlot == 0)
                {
                    bool RedZoneBuff = Buff.IsBuffSlotted(GameController.instance.CameraFollowID, Buff.BuffType.BuffRedZone);
                    if (_myShip != null)
                    {
                        if ((_myShip.ZoneFilter != null) &&
                            (_myShip.ClonedShipInfo != null) &&
                            (_myShip.ClonedShipInfo.ZoneFilter != null))
                        {
                            bool CurrentActiveState = _myShip.ZoneFilter.activeSelf;
                            bool CloneCurrentActiveState = _myShip.ClonedShipInfo.ZoneFilter.activeSelf;

                            // If either filter differs from the buff state, both the ship's and
                            // the clone's filters are rewritten, which keeps the pair matching.
                            if (RedZoneBuff != CurrentActiveState || RedZoneBuff != CloneCurrentActiveState)
                            {
                                _myShip.ZoneFilter.SetActive(RedZoneBuff);
                                _myShip.ClonedShipInfo.ZoneFilter.SetActive(RedZoneBuff);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Nothing is updated while the followed ship is dead, so the icon and tooltip keep their last
    /// state.
    /// </summary>
    private void ManageBuffUI()
    {
        if (!Ship.IsShipAlive(_spaceObjectId))
        {
            return;
        }

        Buff.BuffType CarriedBuff = Buff.WhatBuffCarriedBySO(_spaceObjectId, MySlot);
        if (_myShip != null)
        {
            // When NextBuffSlot changes, only the slot whose index equals it gets BoxImages[1].
            // The icon's overrideSprite is saved and restored around clearing the base sprite.
            if (PreviousNextBuffSlot != _myShip.NextBuffSlot)
            {
                LogHandler.Log("Buff slot changed " + MySlot + " to  " + _myShip.NextBuffSlot);
                PreviousNextBuffSlot = _myShip.NextBuffSlot;
                Sprite SaveoverrideSprite = ImageComponent.overrideSprite;
                ImageComponent.sprite = null;
                BoxImageComponent.overrideSprite = (_myShip.NextBuffSlot == MySlot) ? BoxImages[1] : null;
                ImageComponent.overrideSprite = SaveoverrideSprite;
            }
        }
        // For an empty slot, the icon is hidden and the forced tooltip deadline is set to now, so
        // the check at the end of this method closes the tooltip.
        if (CarriedBuff == Buff.BuffType.none)
        {
            if (ImageComponent != null && ImageComponent.enabled == true)
            {
                LogHandler.Log("Turning off buff slot " + MySlot);
                ImageComponent.enabled = false;
                TimeToStopTooltipDisplay = Time.fixedTime;
            }
        }
        else
        {
            // When a buff appears in a hidden slot, NextBuffSlot advances past it. For example, a
            // buff shown in slot 1 sets it to 2, while one in slot 2 gives 3, which wraps to -1.
            if (_myShip != null && ImageComponent != null && ImageComponent.enabled == false)
            {
                LogHandler.Log("Turning on buff " + CarriedBuff + " slot " + MySlot);
                ImageComponent.enabled = true;
                // If I'm disabled then bump forward to make this buff active the next time the ship hijacked
                // triggers a new slot.
                _myShip.NextBuffSlot = MySlot + 1;
                BoxImageComponent.overrideSprite = null;
                if (_myShip.NextBuffSlot > (2))
                {
                    _myShip.NextBuffSlot = -1;
                }
                // Make sure that the SO info is updated next frame for zone manager.
                TimeNextZoneCheck = 0;
            }
            // Text and sprite are refreshed only when the carried type changes, and the enum value
            // is used as the array index.
            if (ImageComponent != null && CurrentDisplayedBuff != CarriedBuff)
            {
                LogHandler.Log("New buff " + CarriedBuff + " slot " + MySlot);
                CurrentDisplayedBuff = CarriedBuff;
                BuffNameText.text = BuffNames[(int)CarriedBuff];
                BuffDescriptionText.text = BuffDescriptions[(int)CarriedBuff];
                ImageComponent.overrideSprite = BuffSprites[(int)CarriedBuff];
            }
        }
        // On a change to a real buff, the other tooltips and inventory popups are closed. This
        // slot's tooltip is then forced open until now plus BuffTooltipTimeToDisplayOnPickup.
        if (PreviousBuff != CarriedBuff)
        {
            PreviousBuff = CarriedBuff;
            if (CarriedBuff == Buff.BuffType.none)
            {
                LogHandler.Log("Stopping forced buff tooltip for " + CarriedBuff + " slot " + MySlot);
                TimeToStopTooltipDisplay = Time.fixedTime;
            }
            else if (Tooltip != null)
            {
                CloseAllToolTips();
                BuffInventoryHandler.CloseAllInventoryPopups();
                LogHandler.Log("Starting forced buff tooltip for " + CarriedBuff + " slot " + MySlot);
                TimeToStopTooltipDisplay = Time.fixedTime + GameParameters.BuffTooltipTimeToDisplayOnPickup;
                Tooltip.SetActive(true);
            }
        }
        // After the deadline the tooltip closes. Resetting the deadline to float.MaxValue makes
        // this branch run only once per forced display.
        if (Time.fixedTime >= TimeToStopTooltipDisplay)
        {
            LogHandler.Log("Stopping forced buff tooltip for " + CarriedBuff + " slot " + MySlot);
            if (Tooltip != null)
            {
                Tooltip.SetActive(false);
            }
            TimeToStopTooltipDisplay = float.MaxValue;
        }
    }

    /// <summary>
    /// Clicks take effect only while the camera follows the player's own ship.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        LogHandler.Log("OnPointerClick on buf " + MySlot);

        if (GameController.instance.CameraFollowID == GameController.instance.PlayerShipID)
        {
            // Recheck all zone info when next slot number changes
            TimeNextZoneCheck = 0;
            int MyId = GameController.instance.PlayerShipID;
            LogHandler.Log("Clicked on buf " + MySlot);
            CloseAllToolTips();
            Ship ShipData = (Ship)GameController.instance.AllSpaceGameObjects[MyId];
            if (ShipData == null)
            {
                LogHandler.LogError("Bad ship id in OnPointerClick ManageBuffUI slot " + MySlot);
                return;
            }
            // With subsystem buff inventory on, clicking a filled slot toggles its inventory
            // popup. Otherwise, when all slots are full, clicking any slot except ExtraBuffSlot
            // toggles it as NextBuffSlot: clicking the current next slot clears it to -1, and
            // clicking another selects it.
            if (GameParameters.bSubSystemBuffInventory)
            {
                if (ShipData.Buffs[MySlot] != Buff.BuffType.none)
                {
                    buffInventoryHandler.ToggleBuffInventoryPopup();
                }
            }
            else if ((Buff.IsAllBuffsFull(MyId) == true) && (MySlot != GameParameters.ExtraBuffSlot))
            {
                if (ShipData.NextBuffSlot == MySlot)
                {
                    ShipData.NextBuffSlot = -1;
                }
                else
                {
                    ShipData.NextBuffSlot = MySlot;
                }
                LogHandler.Log("BuffUIManager OnPointerClick Ship " + ShipData.SpaceObjectId + " Next buff slot set to " + MySlot);
                // Ends any forced tooltip on the next ManageBuffUI pass.
                TimeToStopTooltipDisplay = Time.fixedTime;
            }
        }
    }

    /// <summary>
    /// Expects all three entries to have been registered by Start; an unset entry fails the assert
    /// and then throws on SetActive.
    /// </summary>
    public static void CloseAllToolTips()
    {
        foreach (GameObject ToolTip in ToolTips)
        {
            LogHandler.Assert(ToolTip != null, "Bad tooltip set");
            ToolTip.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the other tooltips and inventory popups before opening this slot's tooltip.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Tooltip != null)
        {
            LogHandler.Log("Starting buff tooltip slot " + MySlot);
            CloseAllToolTips();
            BuffInventoryHandler.CloseAllInventoryPopups();
            Tooltip.SetActive(true);
        }
        else
        {
            LogHandler.LogError("Tooltip null! ");
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (Tooltip != null)
        {
            // A tooltip forced open by a pickup stays open past the hover and closes at its
            // deadline instead.
            if (TimeToStopTooltipDisplay >= float.MaxValue)
            {
                LogHandler.Log("Stopping buff tooltip slot " + MySlot);
                CloseAllToolTips();
            }
        }
    }
}
