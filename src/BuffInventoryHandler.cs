/*
 * Drives one buff slot's inventory popup: a panel of icons lit for each buff type the player's
 * ship holds, from which mouse or controller picks the buff for this slot. All instances keep
 * their panels in a shared static array, so opening one closes the rest. Update refreshes the slot
 * button and lit icons from the ship, handles navigate, select and back input while the panel is
 * open, and closes it after 5 seconds unless pointer or controller is engaged. The handler removes
 * itself when the inventory subsystem is off.
 */
using Assets.Scripts;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuffInventoryHandler : MonoBehaviour
{
    /// <summary>
    /// Index of the ship's buff slot this handler edits and of its entry in PanelBuffsGameObjects,
    /// so it must be 0 to 2.
    /// </summary>
    public int MySlot;
    public GameObject PanelBuffsGameObject;
    public GameObject PopUpButtonGameObject;
    public GameObject SelectionArrowTransform;

    /// <summary>
    /// Shared by all instances; CloseAllInventoryPopups expects all three entries to be set.
    /// </summary>
    private static GameObject[] PanelBuffsGameObjects = new GameObject[3];
    private GameObject[] LitBuffsGameObjects;

    /// <summary>
    /// Maps icon position to buff type: buffOrder[i] is the type shown by the child named Buff{i}.
    /// </summary>
    public int[] buffOrder;

    /// <summary>
    /// Icon position of the controller cursor, not a buff type.
    /// </summary>
    private int _selectedBuff;

    private bool _useControllerSelection;

    private Button PopUpButtonComponent;

    /// <summary>
    /// True while the pointer is over the handler or a controller choice is in progress; it holds
    /// off the 5 second auto-close.
    /// </summary>
    private bool mouseInTheHouse;
    private float TimeMouseEntered;
    /// <summary>
    /// Time.time when the popup opened, or -1 while closed.
    /// </summary>
    private float TimePopupOpened;
    private GameController gameController;
    void Awake()
    {
        PanelBuffsGameObjects[MySlot] = PanelBuffsGameObject;
        PopUpButtonComponent = PopUpButtonGameObject.GetComponent<Button>();
        LogHandler.Assert(PopUpButtonComponent != null, $"missing popup button component {MySlot}");
    }

    void Start()
    {
        LogHandler.Log($"BuffInventoryHandler starting slot {MySlot}");
        gameController = GameController.instance;
        LitBuffsGameObjects = new GameObject[buffOrder.Length];
        TimePopupOpened = -1;
        // buffOrder must hold exactly 12 entries, one per buff type from 0 up to
        // BuffClone.
        LogHandler.Assert(buffOrder.Length == 12, " MaxBufftypes {GameParameters.MaxBuffTypes} should be one more than Bufforder length {buffOrder.Length}");
        
        for(int i = 0; i < buffOrder.Length; i++)
        {
            string buffName = string.Format("Buff{0}", i);

            GameObject myBuff = PanelBuffsGameObject.FindObject(buffName);

            LitBuffsGameObjects[i] = (myBuff);
         }

        foreach(GameObject buffgo in LitBuffsGameObjects)
        {
            buffgo.SetActive(false);
        }

        OpenClosePopup(false);
        PopUpButtonGameObject.SetActive(false);


        // The popup has already been closed and hidden above, so with the subsystem off only
        // disabling and removing remain.
        if (!GameParameters.bSubSystemBuffInventory)
        {
            LogHandler.Log($"BuffInventoryHandler shutting down slot {MySlot}");
            this.gameObject.SetActive(false);
            Destroy(this);

            return;
        }
        // The slot button starts non-interactable; Update enables it once the slot holds a buff.
        PopUpButtonComponent.interactable = false;
        PopUpButtonGameObject.SetActive(true);
        SelectionArrowTransform.SetActive(false);
        LogHandler.Assert(GameParameters.bServerAuthorityBuffs == false, $"To use new Buff Inventory system requires Client to be in charge of buff pickup");
    }

    void Update()
    {


        int playerShipId = gameController.PlayerShipID;
        if (playerShipId >= 0)
        {
            Ship myShip = (Ship)gameController.AllSpaceGameObjects[playerShipId];
            if (myShip != null)
            {
                bool hasBufInSlot = myShip.Buffs[MySlot] != Buff.BuffType.none;
                PopUpButtonComponent.interactable = hasBufInSlot;

                //show what buffs are inside the ship
                for (int b = 0; PanelBuffsGameObject.activeInHierarchy && b < 12; ++b)
                {
                    Buff.BuffType buffType = (Buff.BuffType)b;

                    bool hasBuf = myShip.IsBufInInventory(buffType);
                    
                    int idx = System.Array.IndexOf(buffOrder, b);
                    LogHandler.Assert(idx >= 0, "missing value in buffOrder {i}");
                    LitBuffsGameObjects[idx].SetActive(hasBuf);
                }

                
             
            }// my ship 
        }// if player ship 

        if (PanelBuffsGameObject.activeInHierarchy)
        {
            if (InputHandler.InputMap.UI.Navigate.triggered)
            {
                Vector2 input = InputHandler.InputMap.UI.Navigate.ReadValue<Vector2>();

                if (Mathf.Abs(input.x) > 0.5F || Mathf.Abs(input.y) > 0.5F)
                {
                    // Right and left move one icon, while up and down move four, as if the icons
                    // were rows of four.
                    int indexOffset = GetOffsetFromInput(input);

                    int modder = buffOrder.Length;
                    _selectedBuff += indexOffset;
                    // The double modulo keeps negative values in range; 1 - 4 = -3, -3 % 12 = -3,
                    // +12 = 9, % 12 = 9.
                    _selectedBuff = ((_selectedBuff % modder) + modder) % modder;
                    int tries = 0;
                    // Keeps stepping the same way past dark icons at most modder - 1 times, so
                    // with no lit icon the cursor stays on a dark one.
                    while (!LitBuffsGameObjects[_selectedBuff].activeInHierarchy && ++tries < modder)
                    {
                        _selectedBuff += indexOffset;
                        _selectedBuff = ((_selectedBuff % modder) + modder) % modder;
                    }
                    SelectionArrowTransform.SetActive(true);
                    mouseInTheHouse = true; 
                    // The arrow is placed at the icon's first child.
                    SelectionArrowTransform.transform.position = LitBuffsGameObjects[_selectedBuff].transform.GetChild(0).transform.position;
                }
            }
            // Only a lit buff, one the ship owns, can be selected.
            if (InputHandler.InputMap.UI.Select.triggered && LitBuffsGameObjects[_selectedBuff].activeInHierarchy)
            {
                BuffSelected(_selectedBuff);
                mouseInTheHouse = false;
            } else if (InputHandler.InputMap.UI.Back.triggered)
            {
                OpenClosePopup(false);
                mouseInTheHouse = false;
            }
        }

        // TimePopupOpened is -1 while closed, so only an open popup is closed here.
        if (TimePopupOpened > 0 && Time.time > TimePopupOpened + 5 && !mouseInTheHouse)
        {
            OpenClosePopup(false);
        }
    }

    private int GetOffsetFromInput(Vector2 input)
    {
        // Horizontal is checked first, so a diagonal moves left or right.
        if (input.x > 0.5F)
        {
            return 1;
        }
        if (input.x < -0.5F)
        {
            return -1;
        }
        if (input.y > 0.5F)
        {
            return -4;
        }
        if (input.y < -0.5F)
        {
            return 4;
        }
        return 0;
    }

    public static void CloseAllInventoryPopups()
    {
        foreach(GameObject panelBuff in PanelBuffsGameObjects)
        {
            panelBuff.SetActive(false);
        }
    }
    public void ToggleBuffInventoryPopup()
    {
        OpenClosePopup(!PanelBuffsGameObject.activeInHierarchy);
    }

    private void OpenClosePopup(bool open)
    {
        if (open)
        {
            LogHandler.Log($"Opening Inventory popup slot  {MySlot}");
            // Opening closes every panel and tool tip first and disables SelectBuffSlot while the
            // popup is open; closing re-enables it.
            CloseAllInventoryPopups();
            BuffUIManager.CloseAllToolTips();
            InputHandler.InputMap.Ship.SelectBuffSlot.Disable();
            TimePopupOpened = Time.time;
        }
        else
        {
            LogHandler.Log($"Closing Inventory popup slot  {MySlot}");
            InputHandler.InputMap.Ship.SelectBuffSlot.Enable();
            TimePopupOpened = -1;
        }
        PanelBuffsGameObject.SetActive(open);
    }

    private void OnMouseEnter()
    {
        mouseInTheHouse = true;
    }

    private void OnMouseExit()
    {
        mouseInTheHouse = false;
    }
    /// <summary>
    /// Maps the icon position to a buff type and puts it in this slot; if another slot holds that
    /// type, it gets this slot's old buff. Slots [FireRate, ThrustSpeed] with MySlot 0 and
    /// ThrustSpeed chosen become [ThrustSpeed, FireRate], and choosing the type already here
    /// changes nothing.
    /// </summary>
    public void BuffSelected(int buffGraphicIndex)
    {
        int buf = buffOrder[buffGraphicIndex];
        LogHandler.LogWarning($"Buff Picture Selected {buffGraphicIndex} which is buff {buf} {(Buff.BuffType)buf}  Slot: {MySlot}");

        int spaceObjectId = gameController.PlayerShipID;
        Ship ship = (Ship)gameController.AllSpaceGameObjects[spaceObjectId];
        Buff.BuffType selectedNewBuff = (Buff.BuffType)buf;


        Buff.BuffType oldBuff = ship.Buffs[MySlot];

        int swapSlot = System.Array.IndexOf(ship.Buffs, selectedNewBuff);
        if (swapSlot >= 0)
        {
            ship.Buffs[swapSlot] = oldBuff;
        }
        ship.Buffs[MySlot] = selectedNewBuff;
        OpenClosePopup(false);

    }

}
