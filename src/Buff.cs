/*
 * Represents a pickup floating in space, plus the static rules for moving buffs between space and
 * ships. Helpers index gameController.AllSpaceGameObjects by space object id. Buffs in space
 * occupy the range starting at GameParameters.BuffStartIndex with MaxBuffsInSpace entries, and
 * ships keep buffs in a Buffs array. A ship touching a pickup leads to GiveShipBuffFromSpace,
 * which picks a slot, asks the server to drop any displaced buff and destroy the pickup, and
 * changes slots locally only for the player's own ship. UpdateBuffsInSpace makes that range match
 * a server-sent list.
 */
using Assets.Scripts;
using System.Collections.Generic;
using UnityEngine;

// the type of buff is stored in a member variable (see Buff.cs)
// the position of the graphic for the buff slot is calculated from the buff type (see BuffUIManager)
public class Buff : SpaceObject
{

    /// <summary>
    /// With none at -1 the real types count from 0, so a cast to int indexes BuffUIManager's
    /// BuffSprites and the inventory's buffOrder. BuffTriBlaster is 12, outside the 0 to 11 range
    /// the inventory panel lights.
    /// </summary>
    public enum BuffType 
    {
        none = -1,
        BuffThrustSpeed,
        BuffFireRate,
        BuffEnergyCapacity,
        BuffBulletDamage,
        BuffShieldIncrease,
        BuffRadarVisiblity,
        BuffRedZone,
        BuffShieldRegen,
        BuffRadarCloaking,
        BuffBounce,
        BuffCloak,
        BuffClone,
        BuffTriBlaster
    }

    #region public members
    public BuffType buffType;
    public GameObject radarMarker;
    #endregion

    #region private members

    // components
    SpriteRenderer mySR;


    private bool DropSOundPlayed;
    /// <summary>
    /// Starts at float.MaxValue, meaning no cleanup is scheduled; while paused, Update adds each
    /// frame's time so paused time is not counted toward it.
    /// </summary>
    private float TimeRedZoneBuffCleanup;
    #endregion

    #region Start-up Functions
    void Awake()
    {
        myRB = GetComponent<Rigidbody2D>();
        mySR = GetComponent<SpriteRenderer>();
        myAS = GetComponent<AudioSource>();
        myAS.spatialBlend = 1.0f; // 3d sound
        destructible = false;
        shield = 0;
        health = 0;
        TimeRedZoneBuffCleanup = float.MaxValue;
        DropSOundPlayed = false;
        myType = SpaceObjectType.Buff;

        radarMarker.GetComponent<SpriteRenderer>().color = GameParameters.RadarColorBuff;

        SpaceObjectAwake();
    }

    // Start is called before the first frame update
    void Start()
    {
        SpaceObjectStart();
    }
    #endregion

    #region Game Play Manipulation 

    // Update is called once per frame
    void Update()
    {
        // While paused only the cleanup time moves; SpaceObjectUpdate and the drop sound wait
        // until play resumes.
        if (GameController.PauseGame) 
        {
            TimeRedZoneBuffCleanup += Time.deltaTime;
            return;
        }

            SpaceObjectUpdate();
            // The drop sound plays once, on the first unpaused frame, rather than in Awake or
            // Start.
            if (!DropSOundPlayed)
            {
                BuffDropSound();
                DropSOundPlayed = true;
            }
    }
    #endregion
    #region Collision 
    // not sure how to make separate layers so pickup has own collider
    void OnTriggerEnter2D(Collider2D collision)
    {
        LogHandler.Log($"Collision buff {SpaceObjectId} {collision.name}");
        // The collider that hit may belong to the ship object itself, a parent or a child, so the
        // SpaceObject is searched for on the collider, then its parents, then its children.
        var SO = collision.GetComponent<SpaceObject>();
        if (SO == null)
        {
            SO = collision.GetComponentInParent<SpaceObject>();
        }
        if (SO == null)
        {
            SO = collision.GetComponentInChildren<SpaceObject>();
        }

        // Only ships pick up buffs; other space objects and plain colliders are logged and
        // ignored.
        if ((SO != null) && (SO.myType == SpaceObjectType.Ship))
        {
            GiveShipBuffFromSpace(SO.SpaceObjectId,SpaceObjectId);
        }
        else 
        {
            LogHandler.Log($"Ignoring buff {SpaceObjectId} collision with non-{(SO == null? "space Object" : "ship")}");
        }
            
    }
    #endregion

    #region  static Buff helpers
    /// <summary>
    /// False for a ship id that is not alive; otherwise the ship reports whether the type is
    /// already in one of its slots.
    /// </summary>
    public static bool IsBuffSlotted(int SpaceObjectId, BuffType buffType)
    {
        bool ret = false;
        if (Ship.IsShipAlive(SpaceObjectId))
        {
            ret = ((Ship)gameController.AllSpaceGameObjects[SpaceObjectId]).IsBuffSlotted(buffType);
        }
        return ret;
    }

    /// <summary>
    /// server logic for dropping a random buff
    /// </summary>
    /// <param name="position"></param>
    public static void DropRandomBuffInSpace(Vector2 position)
    {
        // logic moved to serverside
    }

    /// <summary>
    /// Looks only at slot 0, so a ship whose first slot is empty counts as carrying nothing even if
    /// later slots are filled.
    /// </summary>
    public static bool DoesShipCarryBuff(int SpaceObjectId)
    {
        bool ret = false;
        if (Ship.IsShipAlive(SpaceObjectId))
        {
            ret = ((Ship)gameController.AllSpaceGameObjects[SpaceObjectId]).Buffs[0] == BuffType.none ? false : true;
        }
        return ret;
    }

    /// <summary>
    /// Returns none for a dead ship or an out-of-range slot, logging the bad slot.
    /// </summary>
    public static BuffType WhatBuffCarriedBySO(int SpaceObjectId,int slot)
    {
        if (Ship.IsShipAlive(SpaceObjectId))
        {
            Ship ship = (Ship)gameController.AllSpaceGameObjects[SpaceObjectId];  
            if(slot< 0 || slot >= ship.Buffs.Length)
            {
                LogHandler.LogError($"Bad buff slot for SpaceObjectId {SpaceObjectId} slot {slot}");
                return BuffType.none;
            }
            return ship.Buffs[slot];
        }
        else
            return BuffType.none;
    }

    /// <summary>
    /// Starts true, so a ship id that is not alive counts as full; the loop stops at the first
    /// empty slot among the first MaxBuffsPerShip.
    /// </summary>
    public static bool IsAllBuffsFull(int SpaceObjectId)
    {
        bool ret = true;
        if (Ship.IsShipAlive(SpaceObjectId))
        {
            Ship ship = (Ship)gameController.AllSpaceGameObjects[SpaceObjectId];
            for (int i = 0; ret && i < GameParameters.MaxBuffsPerShip; ++i)
            {
                if (ship.Buffs[i] == BuffType.none)
                {
                    ret = false;
                }
            }
        }
        return ret;
    }


    public static void GiveShipBuffFromSpace(int shipSpaceObjectId,int bufSpaceObjectId)
    {
        // True only for the local player's ship when clients decide pickups; it gates the local
        // slot change, while the server messages below test the same two conditions directly.
        bool BuffPickupAllowed = GameParameters.bServerAuthorityBuffs == false && shipSpaceObjectId == gameController.PlayerShipID;
       
        if (Ship.IsShipAlive(shipSpaceObjectId) && gameController.AllSpaceGameObjects[bufSpaceObjectId] != null)
        {
            
            Ship ship = (Ship)gameController.AllSpaceGameObjects[shipSpaceObjectId];
            Buff.BuffType buffType = ((Buff)gameController.AllSpaceGameObjects[bufSpaceObjectId]).buffType;

            LogHandler.Log($"Give Ship {shipSpaceObjectId}  {buffType} in slot {ship.NextBuffSlot} from buff spaceobject {bufSpaceObjectId} BuffPickupAllowed {BuffPickupAllowed}");

            // A type already in a slot is not taken twice; returning here sends no destroy
            // request, and the TriBlaster check is skipped.
            if (IsBuffSlotted(shipSpaceObjectId, buffType))
            {
                LogHandler.Log($"Ship {shipSpaceObjectId} ignoring duplicate  buff {buffType}");
                return;
            }

            // NextBuffSlot, when 0 or more, names a chosen slot that may already be occupied;
            // otherwise the first empty slot below ExtraBuffSlot is used, and -1 remains if all
            // are full.
            int NewInventorySlot = ship.NextBuffSlot;
            for (int i = 0; NewInventorySlot < 0 && i < GameParameters.ExtraBuffSlot; ++i)
            {
                if (ship.Buffs[i] == Buff.BuffType.none)
                {
                    NewInventorySlot = i;
                }
            }
            // With no slot, the buff can still go into the inventory alone when the inventory
            // subsystem is on and the type is not yet held.
            if (NewInventorySlot >= 0 || ( GameParameters.bSubSystemBuffInventory && !ship.IsBufInInventory(buffType)))
            {

                // Only a slot taken from NextBuffSlot can be occupied, because the search above
                // picks empty slots; its old buff is the one dropped.
                if (NewInventorySlot >=0 && ship.Buffs[NewInventorySlot] != Buff.BuffType.none) 
                {
                    Buff.BuffType oldBuffType = ship.Buffs[NewInventorySlot];


                    LogHandler.LogWarning($"Ship {shipSpaceObjectId} dropping buff {oldBuffType} slot {NewInventorySlot}");

                    // tell the client to Send a drop message to the server to cause all clients to create and drop a buff.  server will verify there is room for a new buff.
                    Vector2 DropPos = ship.GetPosition() + new Vector2(12,12);
                    // The drop is requested as a U: string with the type number and a position
                    // offset by (12,12) from the ship; type 3 from a ship at (100,50) sends
                    // U:3,112,62.
                    if (GameParameters.bServerAuthorityBuffs == false && shipSpaceObjectId == gameController.PlayerShipID)
                    {
                        Vector2 myPos = gameController.AllSpaceGameObjects[gameController.CameraFollowID].GetPosition();
                        string msg = $"U:{(int)oldBuffType},{DropPos.x},{DropPos.y}";
                        gameController.TransmitString(msg);
                        LogHandler.LogWarning($"Requesting drop buff {oldBuffType} msg: {msg}");
                    }
                }
             

                if (GameParameters.bServerAuthorityBuffs == false && shipSpaceObjectId == gameController.PlayerShipID)
                {
                    LogHandler.Log($"Ship {shipSpaceObjectId} tell server buff {bufSpaceObjectId} collected");
                    // tell the server to pickup the buff.  server will remove buff entirely from the space, and drop the old inventory buff.
                    ObjectControlCommand occ = new ObjectControlCommand(bufSpaceObjectId, ObjectControlCommand.eCommand.Destroy);
                    // Removal of the pickup is left to the server through a Destroy command; the
                    // local Buff object is not destroyed here.
                    gameController.TransmitOcc2Server(occ, useUdp: false);
                }

                // set properties of the ship affected by the buffs

                if (BuffPickupAllowed)
                {
                    // When only the inventory path applied, NewInventorySlot is -1 and the buff
                    // joins the inventory without a slot; NextBuffSlot is then cleared so the next
                    // pickup searches again.
                    if (NewInventorySlot >= 0)
                    {
                        ship.Buffs[NewInventorySlot] = buffType;
                    }
                    ship.AddBufToInventory(buffType);
                    ship.NextBuffSlot = -1;
                    LogHandler.Log($"Ship {shipSpaceObjectId} got buff {buffType} slot {NewInventorySlot} was spaceobject {bufSpaceObjectId} ");
                }

            }
            else 
            {
                if(BuffPickupAllowed)
                    LogHandler.Log($"Ship {shipSpaceObjectId} full ignoring buff {buffType} slot: {NewInventorySlot} IsBufInInventory: {ship.IsBufInInventory(buffType)} ");
            }

            // TriBlaster rule: when every slot below ExtraBuffSlot is filled and the extra slot is
            // empty, the extra slot gets BuffTriBlaster. With ExtraBuffSlot 3, for example, slots
            // 0 to 2 must be filled and slot 3 none. This runs for any living ship, even when no
            // slot was found.
            bool gotTriStripes = ship.Buffs[GameParameters.ExtraBuffSlot] == Buff.BuffType.none;
            for (int i = 0; gotTriStripes && i < GameParameters.ExtraBuffSlot; ++i)
            {
                if (ship.Buffs[i] == Buff.BuffType.none)
                {
                    gotTriStripes = false;
                }
            }
            if (gotTriStripes)
            {
                // With the bounty subsystem on, only AI ships receive it.
                if (!GameParameters.bSubSystemBounty || Ship.IsShipAI(ship.SpaceObjectId))
                {
                    ship.Buffs[GameParameters.ExtraBuffSlot] = Buff.BuffType.BuffTriBlaster;
                    ship.Weapon = ObjectControlCommand.WeaponSelectedEnum.Triblaster;
                    ship.myAS.PlayOneShot(SoundsLibrary.Instance.WeaponChangeSound, Assets.Scripts.PersistentData.VolumeLevel);
                    LogHandler.Log($"Ship {shipSpaceObjectId} awarded buff {Buff.BuffType.BuffTriBlaster} ");

                }
            }
        }
    }

    /// <summary>
    /// Does nothing when the id holds no object; the cast expects that object to be a Ship.
    /// </summary>
    public static void RemoveAllBuffs(int SpaceObjectId)
    {
        Ship ship = (Ship)gameController.AllSpaceGameObjects[SpaceObjectId];
        if (ship != null)
        {
            ship.ResetBuffs();
        }
    }

    /// <summary>
    /// Applies the same reset as RemoveAllBuffs, with asserts that the id names a ship.
    /// </summary>
    public static void DropAlLBuffs(int SpaceObjectId)
    {
        LogHandler.Assert(Ship.IsShipPlayerOrAI(SpaceObjectId), $"Not a ship in DropAllBuffs {SpaceObjectId}");

        Ship ship = (Ship)gameController.AllSpaceGameObjects[SpaceObjectId];
        LogHandler.Assert(ship != null, $"null ship in DropAllBuffs {SpaceObjectId}");
        if (ship != null)
        {
            ship.ResetBuffs();
        }
    }

/// <summary>
/// A SpaceObjectId of -1 picks the first free id in the buff range. With BuffStartIndex 100 and
/// MaxBuffsInSpace 5, it checks 100 to 104 and logs an error if all are taken. A given id
/// overwrites that entry without checking it.
/// </summary>
public static void CreateBuffInSpace(BuffType buffType ,Vector2 position,int SpaceObjectId = -1)
    {
        if (buffType == BuffType.none)
            return;

        try
        {
            LogHandler.Log($"CreateBuffInSpace type {buffType} position {position}");
            if (SpaceObjectId == -1)
            {
                for (int i = 0; i < GameParameters.MaxBuffsInSpace; ++i)
                {
                    int SOId = i + GameParameters.BuffStartIndex;

                    if (gameController.AllSpaceGameObjects[SOId] == null)
                    {
                        SpaceObjectId = SOId;
                        break;
                    }
                }
                if (SpaceObjectId < 0)
                {
                    LogHandler.LogError($"Unable to create buff: {(int)buffType} no more room for buffs: {GameParameters.MaxBuffsInSpace}");
                    return;
                }
            }

            Buff newBuff = Instantiate(gameController.BuffPrefab, position, Quaternion.identity);
            // The sprite is looked up by the type's number in the first BuffUIManager's list. Any
            // exception is logged by the catch, and the buff is registered in AllSpaceGameObjects
            // only after every earlier step succeeds.
            newBuff.gameObject.GetComponent<SpriteRenderer>().sprite = BuffUIManager.instances[0].BuffSprites[(int)buffType];
            newBuff.SetHealth(0);
            newBuff.SpaceObjectId = SpaceObjectId;
            newBuff.buffType = buffType;

            gameController.AllSpaceGameObjects[SpaceObjectId] = newBuff;
        }
        catch (System.Exception e) 
        {
            LogHandler.LogError($"Unable to create buff: {(int)buffType} is {buffType}  err: {e}");
            return;
        }

    }
    #endregion

    #region Object Effect support
    public void BuffDropSound()
    {
        // A disabled AudioSource cannot play, so this logs and returns instead.
        if (!this.myAS.enabled)
        {
            LogHandler.LogError($"Trying to play buff drop sound for disabled buff {SpaceObjectId}");
            return;
        }
        
        myAS.PlayOneShot(SoundsLibrary.Instance.BuffDropSound, Assets.Scripts.PersistentData.VolumeLevel);
    }
    #endregion

    #region Server Object support
    public static int BuffCountInSpace()
    {
        int count = 0;
        for (int i = 0; i < GameParameters.MaxBuffsInSpace; ++i)
        {
            // Counts occupied ids in the buff range.
            count += (gameController.AllSpaceGameObjects[GameParameters.BuffStartIndex + i] != null)? 1 : 0;
        }
        return count;
    }
    public static void ClearAllBuffsInSpace() 
    {
        // An empty list makes UpdateBuffsInSpace destroy every buff in the range.
        UpdateBuffsInSpace(new Dictionary<int, ObjectControlCommand.BuffStatusClass>());
    }
    /// <summary>
    /// Walks every id in the buff range. A listed id is created when empty or replaced when its
    /// type differs, while a listed buff of the same type is left as is, position included.
    /// Unlisted ids holding an object are destroyed, and listed ids outside the range are ignored.
    /// </summary>
    public static void UpdateBuffsInSpace(Dictionary<int, ObjectControlCommand.BuffStatusClass> buffs) 
    {
        if (buffs == null)
            return;

        for (int i = 0;  i < GameParameters.MaxBuffsInSpace; ++i)
        {
            int SOIdx = i + GameParameters.BuffStartIndex;
            // The cast expects every object in this range to be a Buff.
            Buff currBuff = (Buff)gameController.AllSpaceGameObjects[SOIdx];
            if(buffs != null && buffs.ContainsKey(SOIdx))
            {
                // this item should be created or exist already
                ObjectControlCommand.BuffStatusClass newBuff = buffs[SOIdx];
                if(currBuff != null && currBuff.buffType != newBuff.buffType)
                {
                    LogHandler.Log($"Replacing buff {SOIdx} {currBuff.buffType} at {currBuff.GetPosition()}");
                    DestroySpaceObject(SOIdx, -3);
                    currBuff = null;
                }

                if(currBuff == null)
                {
                    //create it
                    CreateBuffInSpace(newBuff.buffType, newBuff.position, SOIdx);
                }
            }
            else if (gameController.AllSpaceGameObjects[SOIdx] != null) 
            {
                LogHandler.Log($"Removing buff {SOIdx} {currBuff.buffType} at {currBuff.GetPosition()}");
                DestroySpaceObject(SOIdx, -3);
                // delete it
                
            }
        }
    }

    #endregion
}
