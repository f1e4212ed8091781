/*
 * Builds the server's periodic state-sync commands for game clients from GameController's shared
 * object array, and hands them to GameController to transmit. The bubble path,
 * CreateSendBubbleSyncMsgAllClients, decides once per round whether crystals, stats and bounties
 * go out. It then calls CreateClientSyncMsg for each watched or player ship and sends that command
 * to one client. The broadcast path, TransmitAllPositions, builds a single command for everyone,
 * sends asteroid updates in round-robin batches and sends dead asteroids as a separate text
 * message. Both paths read fixed id ranges of the array and share send timers kept here and on
 * GameController, including PositionSeqNumber and NextTimeSyncDebugInfo. Start must have run
 * first, because it sets gameController and the array reference.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;

namespace Assets.Scripts
{
    //This class synchronizes server and client objects
    public class SyncHandler : MonoBehaviour
    {
        /// <summary>
        /// Static handle set in Awake and again in Start; OnDestroy clears it only while it still
        /// points at this component.
        /// </summary>
        public static SyncHandler instance;
        /// <summary>
        /// Highest dead-asteroid count seen in one sync, kept only so a log line is written each
        /// time a new peak is reached.
        /// </summary>
        private int MaxDeadAsteroids;
        /// <summary>
        /// Fixed-time deadline for the next player-stats send; both paths read it and move it
        /// forward by TimeBetweenStatsSends when stats go out.
        /// </summary>
        private float TimeNextStatsSend;
        /// <summary>
        /// Fixed-time deadline for the next crystal send, moved forward by
        /// TimeBetweenCrystalsBuffsSends; in the bubble path it also gates buffs.
        /// </summary>
        private float TimeNextCrystalsSend;
        /// <summary>
        /// Only the array reference is stored, so objects later placed in it are seen here, but an
        /// array assigned to GameController afterwards would not be. Ships and freighters use the
        /// ids below MaxShips + MaxFreighters, and asteroids, buffs and health crystals start at
        /// their own start indices.
        /// </summary>
        private SpaceObject[] AllSpaceGameObjects;
        private GameController gameController;

        private float NextUpdate;
        private float NextBubbleComputation;
        /// <summary>
        /// Counts bubble rounds; every bNetworkCountUseReliable-th round is sent with useUDP false.
        /// </summary>
        private int PacketsMeantForWebRTC;
        /// <summary>
        /// Unscaled-time deadline for the next bounty-array send; it starts at zero, so the first
        /// eligible round sends.
        /// </summary>
        private float TimeSyncBounties;

        void Awake()
        {
            LogHandler.Log("SyncHandler Awake");
            MaxDeadAsteroids = 0;
            TimeNextStatsSend = 0;
            TimeNextCrystalsSend = 0;
            PacketsMeantForWebRTC = 0;
            // When an older handler registered first, its component is logged and destroyed, so
            // the newest handler takes the static slot.
            if (instance != null)
            {
                LogHandler.LogError("Multiple instance of fSyncHandler");
                Destroy(instance);
            }
            instance = this;
        }

        void Start()
        {
            // Start runs after every Awake in the scene, so GameController.instance is read here
            // rather than in Awake.
            gameController = GameController.instance;
            AllSpaceGameObjects = gameController.AllSpaceGameObjects;
            instance = this;
        }

        void OnDestroy()
        {
            // Clears the static reference so that nothing reaches this instance after it is
            // destroyed, unless a newer handler has already taken it.
            if (instance == this)
            {
                instance = null;
            }
        }

        void FixedUpdate()
        {
        }

        /// <summary>
        /// This method generates a sync message for a client with info about objects in its bubble and sends it to that client.
        /// </summary>
        /// <param name="SpaceObjectId">Client's ship Id</param>
        /// <param name="playerId">Player receiving the message</param>
        void CreateSendBubbleSync2MsgToClient(int SpaceObjectId, int playerId, bool sendCrystals, bool sendStats, bool useUDP, bool sendBounties)
        {
            // Set by CreateClientSyncMsg when the command carries AI debug text, and passed on so
            // the transmit call knows.
            bool containsDebug;
            // The result is null when the ship slot is empty, and that null command is passed on
            // to the transmit call as is.
            var cmd = CreateClientSyncMsg(SpaceObjectId, sendCrystals, sendStats, out containsDebug, sendBounties);

            // The useUDP flag picks the unreliable route; the caller passes the inverse of its
            // forceReliable flag.
            gameController.TransmitCmdToOneClient(playerId, cmd, useUDP, containsDebug);
        }

        void CreateSendBubbleSyncMsgAllClients()
        {
            // Each timer is checked once per round, so every client in the round gets the same
            // decision; the next deadline is set before any message is built.
            bool sendCrystals = Time.fixedTime >= TimeNextCrystalsSend;
            if (sendCrystals)
            {
                TimeNextCrystalsSend = Time.fixedTime + GameParameters.TimeBetweenCrystalsBuffsSends;
            }

            bool sendStats = Time.fixedTime >= TimeNextStatsSend;
            if (sendStats)
            {
                TimeNextStatsSend = Time.fixedTime + GameParameters.TimeBetweenStatsSends;
            }

            PacketsMeantForWebRTC++;
            // Example: with bNetworkCountUseReliable at 10, rounds 10, 20 and 30 are forced
            // reliable and the other rounds go over UDP.
            var forceReliable = PacketsMeantForWebRTC % GameParameters.bNetworkCountUseReliable == 0;
            if (forceReliable)
            {
                LogHandler.Log($"Sending WebRTC msg instead reliable {PacketsMeantForWebRTC} for everyone forceReliable {forceReliable}");
            }

            // Indexed by player id to mark players already served as spectators, so the second
            // loop does not also send them their own ship's view; every spectator id must be below
            // MaxShips.
            bool[] doneList = new bool[GameParameters.MaxShips];

            bool sendBounties = false;
            // Bounties run on unscaled time, unlike crystals and stats, which run on
            // Time.fixedTime.
            if (GameParameters.bSubSystemBounty && Time.unscaledTime >= TimeSyncBounties)
            {
                sendBounties = true;
                TimeSyncBounties = Time.unscaledTime + GameParameters.TimeBetweenBountySends;
            }

            for (int i = 0; i < GameParameters.MaxShips; i++)
            {
                // Every slot below MaxShips is cast to Ship, so those slots must hold a Ship or
                // null.
                Ship ship = (Ship)AllSpaceGameObjects[i];
                if (ship != null)
                {
                    if (ship.HasSpectator)
                    {
                        foreach (var playerId in ship.Spectators)
                        {
                            // Each spectator receives the bubble of the watched ship i, not of any
                            // ship of their own.
                            CreateSendBubbleSync2MsgToClient(i, playerId, sendCrystals, sendStats, !forceReliable, sendBounties);
                            doneList[playerId] = true;
                        }
                    }
                }
            }
            // The second pass covers players not reached as spectators, using the slot id as both
            // ship id and player id, so each player gets the bubble of the ship at their own
            // index.
            for (int i = 0; i < GameParameters.bMaxPlayersAndExtraSpecShips; i++)
            {
                if (!doneList[i] && ((Ship)AllSpaceGameObjects[i]) != null && Ship.IsShipPlayerOrSpectateOnly(i))
                {
                    CreateSendBubbleSync2MsgToClient(i, i, sendCrystals, sendStats, !forceReliable, sendBounties);
                }
            }

            // The debug deadline moves only after all clients are built, so every command in a due
            // round can carry AI debug text.
            if (Time.unscaledTime >= gameController.NextTimeSyncDebugInfo)
            {
                gameController.NextTimeSyncDebugInfo = Time.unscaledTime + GameParameters.TimeBetweenAiDebugSends;
            }
        }

        /// <summary>
        /// Builds one sync command from the viewpoint of ship SpaceObjectId: respawn timers, ships
        /// and freighters in its bubble, asteroids, zones and, when the flags ask, stats, crystals,
        /// buffs and bounties.
        /// </summary>
        public ObjectControlCommand CreateClientSyncMsg(int SpaceObjectId, bool sendCrystals, bool sendStats, out bool containsDebug, bool sendBounties)
        {
            LogHandler.Assert(false, "CreateClientSyncMsg call err {SpaceObjectId}");
            ObjectControlCommand cmd = null;
            containsDebug = false;

            if (AllSpaceGameObjects[SpaceObjectId] == null)
            {
                // Returns null before anything is built; containsDebug has already been set to
                // false.
                return cmd; //ship in this bubble has died or left (Toxic spectators) already
            }

            Ship clientShip = (Ship)AllSpaceGameObjects[SpaceObjectId];
            Dictionary<int, int> dictShipsTimeToRespawn = null;

            // Respawn countdowns are collected for every player ship, whether or not it is in the
            // bubble.
            dictShipsTimeToRespawn = new Dictionary<int, int>(GameParameters.MaxShips);

            for (int id = 0; id < GameParameters.MaxPlayerShips; ++id)
            {
                SpaceObject item = AllSpaceGameObjects[id];
                if (item != null && item.WaitingToRespawn)
                {
                    // Adding 0.5 before the cast rounds to the nearest second: 3.6 s left gives
                    // (int)4.1 = 4, and 3.4 s gives 3. An overdue respawn goes negative and is
                    // clamped to 0 on the next line.
                    int secondsToRespawn = (int)(item.TimeToRespawn - Time.fixedTime + 0.5f);
                    dictShipsTimeToRespawn.Add(id, Mathf.Max(0, secondsToRespawn));
                }
            }

            List<int> objectsInBubble = clientShip.GetSpaceObjectsInRange();
            // The client's own id is added when the range query missed it, so the client always
            // receives its own position.
            if (!objectsInBubble.Contains(SpaceObjectId)) //What happens on respawn?, the client ship may not have been detected by anyone
            {
                objectsInBubble.Add(SpaceObjectId);
            }

            //Let's add the bounty ship
            if (GameParameters.bSubSystemBounty && gameController.Bounties != null)
            {
                // The entry for this ship, when it is not negative, is treated as an object id and
                // added to the bubble, so that object is sent even when it is out of range.
                int bounty = gameController.Bounties[SpaceObjectId];
                if (bounty >= 0)
                {
                    objectsInBubble.Add(bounty);
                }
            }

            Dictionary<int, ObjectControlCommand.AllShipsPositionsClass> dictAllShipsPositions;
            dictAllShipsPositions = new Dictionary<int, ObjectControlCommand.AllShipsPositionsClass>(GameParameters.MaxShips + GameParameters.MaxFreighters);
            for (int id = 0; id < GameParameters.MaxShips + GameParameters.MaxFreighters; ++id)
            {
                // Ships are taken only when they are in the bubble, but every id from
                // FreighterStartIndex upward is always taken.
                if (objectsInBubble.Contains(id) || id >= GameParameters.FreighterStartIndex)
                {
                    SpaceObject item = AllSpaceGameObjects[id];
                    if (item != null)
                    {
                        // Because && binds tighter than ||, a ship must be alive, while a
                        // freighter is taken whenever its slot is filled.
                        if (item.myType == SpaceObject.SpaceObjectType.Ship && Ship.IsShipAlive(id) || item.myType == SpaceObject.SpaceObjectType.Freighter)
                        {
                            ObjectControlCommand.AllShipsPositionsClass allShipsPos = item.GetAllShipsPositionObject();
                            // Each id is visited once, so Add never meets a duplicate key here.
                            dictAllShipsPositions.Add(id, allShipsPos); //client will ignore based on dictionary content
                            //Let's check if we need to add debug info
                            dictAllShipsPositions[id].DebugInfo = string.Empty;
                            // Debug text stays empty unless the shared debug deadline has passed
                            // and the ship is AI-controlled.
                            if (Time.unscaledTime >= gameController.NextTimeSyncDebugInfo && item.myType == SpaceObject.SpaceObjectType.Ship && item.ShipIsAIControlled)
                            {
                                dictAllShipsPositions[id].DebugInfo = item.DebugInfo;
                                containsDebug = true;
                            }
                        }
                    }
                }
            }

            // The full bounty array goes out only in rounds where the bounty timer fired;
            // otherwise the field is null.
            int[] bounties = sendBounties ? gameController.Bounties : null;


            Dictionary<int, ObjectControlCommand.SpaceObjedctStatusClass> dictChangedAsteroids;
            List<int> deadAsteroids;
            dictChangedAsteroids = null;
            deadAsteroids = null;
            // Asteroid data is built only while a game is running: started, past pregame and not
            // over. Otherwise both asteroid fields stay null.
            if (GameParameters.SubsystemAsteroids && gameController.GameStarted && !gameController.InPregame && !gameController.gameOver)
            {
                dictChangedAsteroids = new Dictionary<int, ObjectControlCommand.SpaceObjedctStatusClass>();
                //Are the asteroids to be transmitted in the bubble?
                for (int id = 0; id < objectsInBubble.Count; ++id) //This checks list of ships in bubble, see get spaceObjects inRange Above.
                {
                    // The bubble list can hold any object kind and only asteroids are kept, all
                    // marked Active; every id in the list must refer to a filled slot.
                    int index = objectsInBubble[id];
                    if (AllSpaceGameObjects[index].myType == SpaceObject.SpaceObjectType.Asteroid)
                    {
                        Asteroid asteroid = (Asteroid)AllSpaceGameObjects[index];
   
                        int spaceObjectId = asteroid.SpaceObjectId;
                        SpaceObject.AsteroidType asteroidType = asteroid.asteroidType;
                        int ancestorSpaceObjectId = asteroid.AncestorSpaceObjectId;
                        ObjectControlCommand.SpaceObjedctStatusClass spaceObjectStatus = new ObjectControlCommand.SpaceObjedctStatusClass(spaceObjectId, asteroid.GetPosition(), asteroid.GetScale(), asteroid.GetSpin(), asteroid.GetVelocity(), asteroid.GetHealth(), ObjectControlCommand.SpaceObjedctStatusClass.AsteroidState.Active, asteroidType, ancestorSpaceObjectId);
                        dictChangedAsteroids.Add(index, spaceObjectStatus);

                    }
                }

                //Also check dead asteroids. comparing is too expensive. Let's make it simple.
                for (int id = 0; id < GameParameters.MaxAsteroids; ++id)
                {
                    int asteroidListId = id + GameParameters.AsteroidStartIndex;
                    Asteroid asteroid = (Asteroid)AllSpaceGameObjects[asteroidListId];
                    if (asteroid != null && asteroid.HasBeenActive && !asteroid.gameObject.activeSelf && Time.fixedTime <= asteroid.TimeAsteroidDestroyed + GameParameters.TimeToSyncDeadAsteroidsForAfterDestruction)
                    {
                        // An id cannot be both dead and changed, so the dead listing wins and the
                        // changed entry is dropped.
                        if (dictChangedAsteroids.ContainsKey(asteroidListId))
                        {
                            LogHandler.LogError(String.Format("Asteroid can not be both dead and changed! {0}", asteroidListId));
                            dictChangedAsteroids.Remove(asteroidListId);
                        }
                        // Created lazily, so the field stays null when no asteroid is dead.
                        if (deadAsteroids == null) deadAsteroids = new List<int>();
                        deadAsteroids.Add(asteroidListId);
                    }
                }

                if (deadAsteroids != null && MaxDeadAsteroids < deadAsteroids.Count)
                {
                    LogHandler.Log(String.Format("MaxDeadAsteroids {0}", deadAsteroids.Count));
                    MaxDeadAsteroids = deadAsteroids.Count;
                }
            }

            ObjectControlCommand.RedZoneInfoClass redZoneInfo = new ObjectControlCommand.RedZoneInfoClass();
            // The safe-zone transforms are read whenever a red zone exists, so safeZone must be
            // set alongside it.
            if (PlaceZones.instance.redZone != null)
            {
                redZoneInfo.RedZonePosition = PlaceZones.instance.redZone.transform.position;
                redZoneInfo.RedZoneScale = PlaceZones.instance.redZone.transform.localScale;
                redZoneInfo.SafeZonePosition = PlaceZones.instance.safeZone.transform.position;
                redZoneInfo.SafeZoneScale = PlaceZones.instance.safeZone.transform.localScale;
                redZoneInfo.ZoneTime = PlaceZones.instance.ZoneTime;
            }
            else
            {
                // With no red zone, all positions and scales are sent as zero and ZoneTime is left
                // unset.
                redZoneInfo.RedZonePosition = Vector2.zero;
                redZoneInfo.RedZoneScale = Vector2.zero;
                redZoneInfo.SafeZonePosition = Vector2.zero;
                redZoneInfo.SafeZoneScale = Vector2.zero;
            }

            ObjectControlCommand.PlayerStatsClass stats = null;
            if (sendStats)
            {
                stats = gameController.PlayerStats;
            }

            //Send crystals if there is a matching timing.
            Dictionary<int, ObjectControlCommand.CrystalStatusClass> crystals = null;

            Dictionary<int, ObjectControlCommand.BuffStatusClass> crystalBuffs = null;
            if (sendCrystals)
            {
                int buffsCount = Buff.BuffCountInSpace();
                // Capacity is at least 1, and in crystal rounds the dictionary is created even
                // with no buffs, so the client receives an empty set rather than null.
                crystalBuffs = new Dictionary<int, ObjectControlCommand.BuffStatusClass>(Mathf.Max(1, buffsCount));
                if (buffsCount > 0)
                {
                    for (int id = 0; id < GameParameters.MaxBuffsInSpace; ++id)
                    {
                        int index = id + GameParameters.BuffStartIndex;
                        // Filtering by bubble applies only when both SyncBubbleActive and
                        // SyncBubbleVersion2 are true; otherwise every buff and crystal is sent.
                        if (!GameParameters.SyncBubbleActive || !GameParameters.SyncBubbleVersion2 || objectsInBubble.Contains(index))
                        {
                            Buff item = (Buff)AllSpaceGameObjects[index];
                            if (item != null)
                            {
                                // Keyed by the buff's own SpaceObjectId, not by its slot index.
                                crystalBuffs.Add(item.SpaceObjectId, new ObjectControlCommand.BuffStatusClass(item));
                            }
                        }
                    }
                }

                crystals = new Dictionary<int, ObjectControlCommand.CrystalStatusClass>(GameParameters.MaxCrystals);
                for (int id = 0; id < GameParameters.MaxCrystals; ++id)
                {
                    int index = id + GameParameters.HealthCrystalStartIndex;

                    if (!GameParameters.SyncBubbleActive || !GameParameters.SyncBubbleVersion2 || objectsInBubble.Contains(index))
                    {
                        if (AllSpaceGameObjects[index] != null && AllSpaceGameObjects[index].gameObject.activeSelf)
                        {
                            crystals.Add(index, AllSpaceGameObjects[index] as HealthCrystal);
                        }
                    }
                }
            }

            // Seconds left until doom mode, measured on unscaled time; a negative TimeToDoomMode
            // is sent as -1. For example, 130 at an unscaled time of 100 gives 30.
            float timeToExitSeconds = gameController.TimeToDoomMode < 0 ? -1 : gameController.TimeToDoomMode - Time.unscaledTime;
            // The post-increment gives each built command the current sequence number and advances
            // the shared counter, so numbers rise across clients and across both paths.
            cmd = new ObjectControlCommand(timeToExitSeconds, dictAllShipsPositions, gameController.ActiveShips, deadAsteroids, dictChangedAsteroids,gameController.PositionSeqNumber++,
                                                                stats, crystals, crystalBuffs, redZoneInfo, dictShipsTimeToRespawn, gameController.ShipsAlive, bounties);

            return cmd;
        }

        /// <summary>
        /// Builds one command for all clients with alive ships near a player, every alive
        /// freighter, a round-robin batch of asteroids, buffs, and crystals and stats on their
        /// timers.
        /// </summary>
        void TransmitAllPositions()
        {
            //SYNC
            //Sync crystals, buffs and health crystals only periodically

            bool containsDebug = false;

            Dictionary<int, ObjectControlCommand.AllShipsPositionsClass> dictAllShipsPositions;
            dictAllShipsPositions = new Dictionary<int, ObjectControlCommand.AllShipsPositionsClass>(GameParameters.MaxShips + GameParameters.MaxFreighters);
            // Counts waiting player ships only to size the respawn dictionary, which stays null
            // when there are none.
            int numberOfWaitingToRespawn = 0;
            for (int id = 0; id < GameParameters.MaxShips + GameParameters.MaxFreighters; ++id)
            {
                SpaceObject item = AllSpaceGameObjects[id];
                if (item != null && item.WaitingToRespawn && Ship.IsShipPlayer(id))
                {
                    numberOfWaitingToRespawn += 1;
                }

                if (item != null) 
                {
                    if ((item.myType == SpaceObject.SpaceObjectType.Ship && Ship.IsShipAlive(id)) ||
                        (item.myType == SpaceObject.SpaceObjectType.Freighter && Freighter.IsFreighterAlive(id)))
                    {
                        // Ships are included only when near a player ship, while alive freighters
                        // are always included.
                        if (item.NearPlayerShip || item.myType == SpaceObject.SpaceObjectType.Freighter)
                        {
                            ObjectControlCommand.AllShipsPositionsClass allShipsPos = item.GetAllShipsPositionObject();
                            int key = item.SpaceObjectId;
                            // Keyed by the object's SpaceObjectId rather than the loop index.
                            dictAllShipsPositions.Add(key, allShipsPos);
                            //Let's check if we need to add debug info
                            dictAllShipsPositions[key].DebugInfo = string.Empty;
                            if (Time.unscaledTime >= gameController.NextTimeSyncDebugInfo && item.myType == SpaceObject.SpaceObjectType.Ship && item.ShipIsAIControlled)
                            {
                                dictAllShipsPositions[key].DebugInfo = item.DebugInfo;
                                containsDebug = true;
                            }
                        }
                    }
                }
            }

            // The debug deadline moves after the loop, so every AI ship in this command could
            // carry debug text.
            if(Time.unscaledTime >= gameController.NextTimeSyncDebugInfo)
            {
                gameController.NextTimeSyncDebugInfo = Time.unscaledTime + GameParameters.TimeBetweenAiDebugSends;
            }

            Dictionary<int, int> dictShipsTimeToRespawn = null;
            if (numberOfWaitingToRespawn > 0)
            {
                dictShipsTimeToRespawn = new Dictionary<int, int>(numberOfWaitingToRespawn);
                // Only ids below MaxPlayerShips are filled, so the count above serves only as a
                // capacity hint.
                for (int id = 0; id < GameParameters.MaxPlayerShips; ++id)
                {
                    SpaceObject item = AllSpaceGameObjects[id];
                    if (item != null && item.WaitingToRespawn)
                    {
                        int secondsToRespawn = (int)(item.TimeToRespawn - Time.fixedTime + 0.5f);
                        dictShipsTimeToRespawn.Add(id, Mathf.Max(0, secondsToRespawn));
                    }
                }
            }

            Dictionary<int, ObjectControlCommand.SpaceObjedctStatusClass> dictChangedAsteroids;
            dictChangedAsteroids = null;
            if (GameParameters.SubsystemAsteroids && gameController.GameStarted && !gameController.InPregame && !gameController.gameOver)
            {
                dictChangedAsteroids = new Dictionary<int, ObjectControlCommand.SpaceObjedctStatusClass>(GameParameters.MaxAsteroidsPerSync);
                //Do we have space to include them all?
                //If not, round robin for the ones not included
                int firstAsteroidId = gameController.LastAsteroidIdSent;
                while (dictChangedAsteroids.Count < GameParameters.MaxAsteroidsPerSync)
                {
                    gameController.LastAsteroidIdSent = (gameController.LastAsteroidIdSent + 1) % GameParameters.MaxAsteroids;
                    // The starting id itself is not examined in this call, because the loop stops
                    // on reaching it again.
                    if (firstAsteroidId == gameController.LastAsteroidIdSent) break; //I have sent all asteroids
                    int index = gameController.LastAsteroidIdSent + GameParameters.AsteroidStartIndex;
                    Asteroid asteroid = (Asteroid)AllSpaceGameObjects[index];
                    // Inactive or never-active asteroids are skipped and do not count toward the
                    // batch limit.
                    if (asteroid != null && asteroid.HasBeenActive && asteroid.gameObject.activeSelf)
                    {
                        //Control asteroidState, depending on gameObject.active
                        var asteroidState = asteroid.gameObject.activeSelf ? 0 : 1;

                        int spaceObjectId = asteroid.SpaceObjectId;
                        SpaceObject.AsteroidType asteroidType = asteroid.asteroidType;
                        int ancestorSpaceObjectId = asteroid.AncestorSpaceObjectId;
                        ObjectControlCommand.SpaceObjedctStatusClass spaceObjectStatus = new ObjectControlCommand.SpaceObjedctStatusClass(spaceObjectId, asteroid.GetPosition(), asteroid.GetScale(), asteroid.GetSpin(), asteroid.GetVelocity(), asteroid.GetHealth(), (ObjectControlCommand.SpaceObjedctStatusClass.AsteroidState)asteroidState, asteroidType, ancestorSpaceObjectId);
                        dictChangedAsteroids.Add(index, spaceObjectStatus);
                    }

                }//while()

                //Send in failsafe tx, after a number of missed tx, all acks
                if (gameController.LastDeadAsteroidSyncSent + GameParameters.TimeBetweenSyncDeadAsteroids <= Time.fixedTime)
                {
                    // The text is "AsteroidsDead:" followed by each listed slot id and a
                    // semicolon, for example "AsteroidsDead:512;530;"; the capacity allows five
                    // characters per asteroid.
                    StringBuilder sb = new StringBuilder(GameParameters.MaxAsteroids * 5);
                    sb.Append("AsteroidsDead:");
                    int deadAsteroidCount = 0;
                    for (int id = 0; id < GameParameters.MaxAsteroids; ++id)
                    {
                        int asteroidListId = id + GameParameters.AsteroidStartIndex;
                        Asteroid asteroid = (Asteroid)AllSpaceGameObjects[asteroidListId];
                        if (asteroid != null && asteroid.HasBeenActive && !asteroid.gameObject.activeSelf && Time.fixedTime <= asteroid.TimeAsteroidDestroyed + GameParameters.TimeToSyncDeadAsteroidsForAfterDestruction)
                        {
                            sb.Append(asteroidListId.ToString());
                            sb.Append(";");
                            deadAsteroidCount += 1;
                        }
                    }
                    if (MaxDeadAsteroids < deadAsteroidCount)
                    {
                        LogHandler.Log(String.Format("MaxDeadAsteroids {0}", deadAsteroidCount));
                        MaxDeadAsteroids = deadAsteroidCount;
                    }

                    if (deadAsteroidCount > 0)
                    {
                        gameController.LastDeadAsteroidSyncSent = Time.fixedTime;
                        gameController.TransmitMessageToAllClients(sb.ToString(), false, false);
                    }


                }
            }

            // Here buffs are sent on every call, not gated by the crystal timer as in the bubble
            // path.
            int buffsCount = Buff.BuffCountInSpace();
            Dictionary<int, ObjectControlCommand.BuffStatusClass> crystalBuffs = null;
            if (buffsCount > 0)
            {
                crystalBuffs = new Dictionary<int, ObjectControlCommand.BuffStatusClass>(buffsCount);
                for (int id = 0; id < GameParameters.MaxBuffsInSpace; ++id)
                {
                    Buff item = (Buff)AllSpaceGameObjects[id + GameParameters.BuffStartIndex];
                    if (item != null)
                    {
                        crystalBuffs.Add(item.SpaceObjectId, new ObjectControlCommand.BuffStatusClass(item));
                    }
                }
            }

            ObjectControlCommand.RedZoneInfoClass redZoneInfo = new ObjectControlCommand.RedZoneInfoClass();
            if (PlaceZones.instance.redZone != null)
            {
                redZoneInfo.RedZonePosition = PlaceZones.instance.redZone.transform.position;
                redZoneInfo.RedZoneScale = PlaceZones.instance.redZone.transform.localScale;
                redZoneInfo.SafeZonePosition = PlaceZones.instance.safeZone.transform.position;
                redZoneInfo.SafeZoneScale = PlaceZones.instance.safeZone.transform.localScale;
                redZoneInfo.ZoneTime = PlaceZones.instance.ZoneTime;

            }
            else
            {
                redZoneInfo.RedZonePosition = Vector2.zero;
                redZoneInfo.RedZoneScale = Vector2.zero;
                redZoneInfo.SafeZonePosition = Vector2.zero;
                redZoneInfo.SafeZoneScale = Vector2.zero;
            }

            //ALL RIGHT. Stats and player status should also be synced at a lower speed
            ObjectControlCommand.PlayerStatsClass stats = null;
            // Shares the stats deadline with the bubble path, so a send from either path delays
            // the other.
            if (Time.fixedTime >= TimeNextStatsSend)
            {
                stats = gameController.PlayerStats;
                TimeNextStatsSend = Time.fixedTime + GameParameters.TimeBetweenStatsSends;
            }

            //Send crystals if there is a matching timing

            Dictionary<int, ObjectControlCommand.CrystalStatusClass> crystals = null;
            if (Time.fixedTime >= TimeNextCrystalsSend)
            {
                // Two passes over the crystals: the first counts the active ones to size the
                // dictionary exactly, and the second fills it.
                int activeCrystals = 0;
                for (int id = 0; id < GameParameters.MaxCrystals; ++id)
                {
                    int index = id + GameParameters.HealthCrystalStartIndex;
                    if (AllSpaceGameObjects[index] != null && AllSpaceGameObjects[index].gameObject.activeSelf)
                    {
                        ++activeCrystals;
                    }
                }

                crystals = new Dictionary<int, ObjectControlCommand.CrystalStatusClass>(activeCrystals);
                for (int id = 0; id < GameParameters.MaxCrystals; ++id)
                {
                    int index = id + GameParameters.HealthCrystalStartIndex;
                    if (AllSpaceGameObjects[index] != null && AllSpaceGameObjects[index].gameObject.activeSelf)
                    {
                        HealthCrystal crystal = AllSpaceGameObjects[index] as HealthCrystal;
                        crystals.Add(index, crystal);
                    }
                }
                TimeNextCrystalsSend = Time.fixedTime + GameParameters.TimeBetweenCrystalsBuffsSends;
            }

            float timeToExitSeconds = gameController.TimeToDoomMode < 0 ? -1 : gameController.TimeToDoomMode - Time.unscaledTime;
            // Dead asteroids are null here because they travel in the separate text message; the
            // full bounty array is always included.
            ObjectControlCommand cmd = new ObjectControlCommand(timeToExitSeconds, dictAllShipsPositions, gameController.ActiveShips, null, dictChangedAsteroids, gameController.PositionSeqNumber++,
                                                                            stats, crystals, crystalBuffs, redZoneInfo, dictShipsTimeToRespawn, gameController.ShipsAlive, gameController.Bounties);

            // Records the fixed time of this broadcast on GameController.
            gameController.LastSyncSent = Time.fixedTime;

            LogHandler.Log("Sending sync to everyone");

            gameController.TransmitCmdToAllClients(cmd, true, containsDebug);
        }
    }
}
