/*
 * Runs the shared behaviour of ships, asteroids, freighters and other space objects: stat setup
 * and shield recharge, accessors over the transform and Rigidbody2D, zone tests, command handling,
 * damage and death. An ObjectControlCommand enters ProcessControlCommand, which sends movement to
 * ApplyMovement, snapshots to ApplyPositionEntry or ApplySync, and destroy commands to
 * ObjectDestroyed. TakeDamage also ends in ObjectDestroyed once health reaches zero, and that
 * method picks ShipKilled, the asteroid's own destroy, freighter deactivation or
 * DestroySpaceObject by object type. All of these share gameController state: AllSpaceGameObjects
 * indexed by object id, ActiveShips, KillHistory and PlayerKillsById. Subclasses fill in firing,
 * rotation and thruster handling through the virtual overridables.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts;
using UnityEngine;
using static Assets.Scripts.ObjectControlCommand;

public partial class SpaceObject
{
    /// <summary>
    /// AsteroidNone is the field default, so any object that is not an asteroid keeps it.
    /// </summary>
    public enum AsteroidType
    {
        AsteroidSmall,
        AsteroidMedium,
        AsteroidLarge,
        AsteroidXL,
        AsteroidNone
    };

    /// <summary>
    /// Values kept in GameController.ActiveShips besides the killer id of a dead ship.
    /// </summary>
    public enum ObjectStates
    {
        /// <summary>
        /// Because the alive mark equals PlayerNotSeenYetFromServer, ShipKilled stores
        /// OnServerButInactiveDueToCollision instead whenever the killer id has that value, so a
        /// death is never written as the alive mark.
        /// </summary>
        OnServerAndAlive = GameParameters.PlayerNotSeenYetFromServer,
        OnServerButInactiveDueToCollision = -2
    };

    /// <summary>
    /// ApplyMovement picks the direction from the two rotate inputs. Both pressed or neither
    /// pressed gives None.
    /// </summary>
    public enum RotationDirection
    {
        None,
        Left,
        Right
    };

    public AsteroidType asteroidType = AsteroidType.AsteroidNone;
    public ThrusterStateEnum ThrusterState = ThrusterStateEnum.OFF;
    public WeaponSelectedEnum Weapon = WeaponSelectedEnum.SingleShot;
    public List<int> Spectators = new List<int>();
    public float shield;
    public float energyEarned;
    /// <summary>
    /// Boost fuel on a 0 to 100 scale. ApplyMovement drains it while boosting, and RestoreSomeBoost
    /// refills it up to 100.
    /// </summary>
    public float boostMeter = 100f;
    public bool boosting;
    public float lastBoostTime;
    public float rotateSpeed;
    public bool GodMode;
    public bool WaitingToRespawn;
    /// <summary>
    /// -1 means no respawn is pending. Otherwise it holds the Time.fixedTime after which ApplySync
    /// may bring the ship back.
    /// </summary>
    public float TimeToRespawn = -1;
    /// <summary>
    /// Set on every activation and never cleared in this code.
    /// </summary>
    public bool HasBeenActive;
    /// <summary>
    /// Set when this client, not the server, destroyed an asteroid or freighter, as decided by the
    /// server-authority flags in ObjectDestroyed.
    /// </summary>
    public bool DestroyedByClient;
    public bool SoundPlayed;
    public bool NearPlayerShip;
    /// <summary>
    /// TakeDamage stamps this with Time.fixedTime on both the victim and a living attacker ship.
    /// </summary>
    public float TimeOfLastCombat;
    /// <summary>
    /// ProcessControlCommand ignores movement input until Time.fixedTime reaches this value.
    /// </summary>
    public float TimeToContinueMovement;

    /// <summary>
    /// True only for the Ship whose id matches gameController.PlayerShipID. Incoming movement, fire
    /// and snapshots skip this ship because local input drives it.
    /// </summary>
    public bool IsOneAndOnlyPlayerShip
    {
        get { return myType == SpaceObjectType.Ship && gameController != null && SpaceObjectId == gameController.PlayerShipID; }
    }

    #region Overridables
    public virtual void Fire()
    {
    }

    /// <summary>
    /// The base version zeroes rotateSpeed, so ApplyMovement never turns an object that does not
    /// override it.
    /// </summary>
    protected virtual void Rotate(RotationDirection direction)
    {
        rotateSpeed = 0;
    }

    /// <summary>
    /// The base version only records the state; it ignores the rotate flags.
    /// </summary>
    public virtual void HandleThruster(ThrusterStateEnum thrusterState, bool rotateRight = false, bool rotateLeft = false)
    {
        ThrusterState = thrusterState;
    }

    protected virtual void OnActivate(bool activate)
    {
    }

    public virtual void ResetBuffs()
    {
        // The initializer lists four slots, so MaxBuffsPerShip must be a constant equal to four
        // for this array creation to compile.
        Buffs = new Buff.BuffType[GameParameters.MaxBuffsPerShip] { Buff.BuffType.none, Buff.BuffType.none, Buff.BuffType.none, Buff.BuffType.none };
    }

    public virtual void PlayCollisionSound(bool bounceCollision)
    {
    }

    public virtual void SpawnDeathSound(string explosion = null)
    {
    }
    #endregion

    #region Lifecycle
    /// <summary>
    /// Ships take their maximums from GameParameters and freighters their health. Other types keep
    /// whatever MaxHealth they already have, and every type starts at full health with the thruster
    /// off.
    /// </summary>
    protected void SpaceObjectAwake()
    {
        if (gameController == null)
        {
            gameController = GameController.instance;
        }
        Spectators = new List<int>();
        if (myType == SpaceObjectType.Ship)
        {
            MaxHealth = (int)GameParameters.MaxHealth;
            MaxShield = (int)GameParameters.MaxShield;
            // NaturalMaxEnergy keeps the unbuffed cap, so SpaceObjectUpdate can add the energy
            // buff on top of it at every step.
            NaturalMaxEnergy = MaxEnergy = GameParameters.MaxEnergy;
        }
        else if (myType == SpaceObjectType.Freighter)
        {
            MaxHealth = GameParameters.FreighterHealth;
        }
        health = MaxHealth;
        boostMeter = 100f;
        TimeToRespawn = -1;
        ThrusterState = ThrusterStateEnum.OFF;
    }

    protected void SpaceObjectStart()
    {
        // Objects without ActivateAtStart stay as they are until something calls
        // ActivateSpaceObject.
        if (ActivateAtStart)
        {
            ActivateSpaceObject(true);
        }
    }

    /// <summary>
    /// Ships call this on every fixed step: buffed maximums follow the slotted buffs and the shield
    /// recharges once out of combat.
    /// </summary>
    protected void SpaceObjectUpdate()
    {
        if (myType != SpaceObjectType.Ship || GameController.PauseGame)
        {
            return;
        }
        Ship ship = (Ship)this;
        // Both maximums are rebuilt from the base values at every step, so removing a buff drops
        // them back. A shield already above a lowered MaxShield is not cut here, because
        // recharging stops instead.
        MaxShield = (int)GameParameters.MaxShield + (int)(Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffShieldIncrease) ? GameParameters.BuffShieldIncrease : 0);
        MaxEnergy = NaturalMaxEnergy + (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffEnergyCapacity) ? GameParameters.BuffEnergyCapacityIncrease : 0);
        ship.ShieldIsRecharging = !ship.IsInCombat() && shield < MaxShield;
        if (ship.ShieldIsRecharging)
        {
            // If the rate comes to 10 per second and the fixed step is 0.02 s, each step adds 0.2,
            // and the regen buff multiplies that amount.
            float rate = MaxShield / GameParameters.TimeToFullyChargeShieldsSeconds;
            if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffShieldRegen))
            {
                rate *= GameParameters.BuffShieldRechargeMultiplier;
            }
            shield = Mathf.Min(MaxShield, shield + rate * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Plays the spawn animation and sound where the object appears.
    /// </summary>
    protected void SpawnStart()
    {
        // With no controller or no spawn prefab there is simply no effect.
        if (gameController == null || gameController.SpawnPrefab == null)
        {
            return;
        }
        GameObject spawn = Instantiate(gameController.SpawnPrefab, transform.position, Quaternion.identity);
        // Freighters use their own size multiplier; every other type uses the ship multiplier.
        float scale = myType == SpaceObjectType.Freighter ? GameParameters.cFreighterSpawnSizeMultiplier : GameParameters.cShipSpawnSizeMultiplier;
        spawn.transform.localScale = new Vector3(scale, scale, scale);
        // The DeathSound component is optional on the prefab; without it the effect shows but
        // plays no sound or animation.
        DeathSound spawnSound = spawn.GetComponent<DeathSound>();
        if (spawnSound != null)
        {
            spawnSound.animationSpeed = GameParameters.cShipSpawnAnimation.Speed;
            spawnSound.PlaySound(SoundsLibrary.Instance[GameParameters.cShipSpawnAnimation.Sound]);
            spawnSound.PlayAnim(GameParameters.cShipSpawnAnimation.Animation);
        }
    }
    #endregion

    #region State access
    public Vector2 GetPosition()
    {
        return transform.position;
    }

    public void SetPosition(Vector2 position)
    {
        // Keeps the current z, so the object's depth does not change when it moves.
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    public Vector2 GetVelocity()
    {
        // Without a Rigidbody2D the stored velocity field stands in. SetVelocity writes both, so
        // the two agree.
        return myRB != null ? myRB.velocity : velocity;
    }

    public void SetVelocity(Vector2 newVelocity)
    {
        velocity = newVelocity;
        if (myRB != null)
        {
            myRB.velocity = newVelocity;
        }
    }

    public float GetSpin()
    {
        // Objects without a rigidbody report no spin, and SetSpin does nothing for them.
        return myRB != null ? myRB.angularVelocity : 0;
    }

    public void SetSpin(float spin)
    {
        if (myRB != null)
        {
            myRB.angularVelocity = spin;
        }
    }

    public Vector2 GetScale()
    {
        return transform.localScale;
    }

    public void SetScale(Vector2 scale)
    {
        // The z scale is always forced to 1.
        transform.localScale = new Vector3(scale.x, scale.y, 1);
    }

    /// <summary>
    /// Heading in degrees, 0 to 360, counter-clockwise from up.
    /// </summary>
    public float GetRotation()
    {
        return transform.eulerAngles.z;
    }

    public void SetAngle(float degrees)
    {
        transform.rotation = Quaternion.Euler(0, 0, degrees);
    }

    public float GetHealth()
    {
        return health;
    }

    public void SetHealth(float newHealth)
    {
        // Health is stored as an integer, so the value is rounded to the nearest whole number.
        health = Mathf.RoundToInt(newHealth);
    }

    public float GetShield()
    {
        return shield;
    }

    public int GetEnergy()
    {
        return energy;
    }

    public float GetEnergyEarned()
    {
        return energyEarned;
    }

    public ThrusterStateEnum GetThruster()
    {
        return ThrusterState;
    }

    public void ResetHealth()
    {
        health = MaxHealth;
    }

    public void ResetShield()
    {
        shield = MaxShield;
    }

    public void ResetEnergy()
    {
        energy = MaxEnergy;
    }

    public void ResetEarnedEnergy()
    {
        energyEarned = 0;
    }

    public void RestoreSomeBoost()
    {
        // Called once per fixed step. For example, a recharge of 20 per second over a 0.02 s step
        // adds 0.4, capped at 100.
        boostMeter = Mathf.Min(100f, boostMeter + GameParameters.ShipBoostInfo.RechargePerSecond * Time.fixedDeltaTime);
    }

    public AllShipsPositionsClass GetAllShipsPositionObject()
    {
        // For objects that are not ships, the snapshot carries the object's own Buffs field, -1 as
        // the next buff slot and a null buff inventory.
        Ship ship = this as Ship;
        return new AllShipsPositionsClass(GetPosition(), GetHealth(), energy, energyEarned, shield, GetRotation(), GetVelocity(), ThrusterState,
            ship != null ? ship.Buffs : Buffs, ship != null ? ship.NextBuffSlot : -1, Weapon, GetSpin(), GodMode, boosting, ship?.BuffInventory);
    }

    public bool IsFreighterAlive()
    {
        return Freighter.IsFreighterAlive(SpaceObjectId);
    }

    public List<int> GetSpaceObjectsInRange()
    {
        List<int> inRange = new List<int>();
        // Squared distances are compared to avoid a square root. Only non-null, active slots
        // count, and the result holds slot indexes, which are object ids.
        float rangeSqr = GameParameters.SyncBubbleRadius * GameParameters.SyncBubbleRadius;
        for (int id = 0; id < gameController.AllSpaceGameObjects.Length; id++)
        {
            SpaceObject so = gameController.AllSpaceGameObjects[id];
            if (so != null && so.gameObject.activeSelf && (so.GetPosition() - GetPosition()).sqrMagnitude <= rangeSqr)
            {
                inRange.Add(id);
            }
        }
        return inRange;
    }

    /// <summary>
    /// On deactivation the thruster is switched off first, then the GameObject is toggled, and only
    /// then is OnActivate told of the change.
    /// </summary>
    public void ActivateSpaceObject(bool activate)
    {
        if (activate)
        {
            HasBeenActive = true;
        }
        else
        {
            HandleThruster(ThrusterStateEnum.OFF);
        }
        gameObject.SetActive(activate);
        OnActivate(activate);
    }
    #endregion

    #region Zones
    public bool IsInsideRedZone(float margin = 0f)
    {
        return IsInsideRedZone(GetPosition(), margin);
    }

    public static bool IsInsideRedZone(SpaceObject so, float margin)
    {
        return so != null && so.IsInsideRedZone(margin);
    }

    /// <summary>
    /// The red zone is everything outside the circle whose radius is the red zone's x scale; the
    /// margin widens the red zone inward. No zone (scale 0) means nothing is inside it.
    /// </summary>
    public static bool IsInsideRedZone(Vector2 position, float margin = 0f)
    {
        if (PlaceZones.instance == null || PlaceZones.instance.redZone == null)
        {
            // Without PlaceZones or a red zone, no position counts as inside it.
            return false;
        }
        Transform zone = PlaceZones.instance.redZone.transform;
        float radius = zone.localScale.x;
        // Example: radius 100, distance 95 and margin 10 give 105 > 100, so the position is
        // inside. With margin 0 it is not.
        return radius > 0 && Vector2.Distance(position, zone.position) + margin > radius;
    }

    public bool IsOutsideOfSafeZone()
    {
        if (PlaceZones.instance == null || PlaceZones.instance.safeZone == null)
        {
            return false;
        }
        Transform zone = PlaceZones.instance.safeZone.transform;
        // Unlike the red zone there is no radius check here, so a safe zone of scale 0 puts every
        // position except its exact centre outside.
        return Vector2.Distance(GetPosition(), zone.position) > zone.localScale.x;
    }

    public static bool IsOutOfMap(Vector2 position)
    {
        // The map runs from -MapSizeX to +MapSizeX and from -MapSizeY to +MapSizeY. Being past
        // either axis is enough.
        return Mathf.Abs(position.x) > GameParameters.MapSizeX || Mathf.Abs(position.y) > GameParameters.MapSizeY;
    }
    #endregion

    #region Commands
    /// <summary>
    /// Applies a command from local input or the server: movement and fire, the destroy commands,
    /// and a SyncClients snapshot (this object's entry in AllPositions, AsteroidsChanges,
    /// DeadAsteroids and RespawnTimers).
    /// </summary>
    public void ProcessControlCommand(ObjectControlCommand occ, bool? fromWebRTC = null)
    {
        switch (occ.Command)
        {
            case eCommand.PerformMovement:
                // A valid position entry is applied to every object except our own ship.
                if (occ.CurrentPostion != null && occ.CurrentPostion.ValidEntry && !IsOneAndOnlyPlayerShip)
                {
                    ApplyPositionEntry(occ.CurrentPostion);
                }
                // Movement applies only to active objects whose movement delay has ended.
                if (gameObject.activeSelf && Time.fixedTime >= TimeToContinueMovement)
                {
                    ApplyMovement(occ);
                }
                break;
            case eCommand.FireOnly:
                // Our own ship does not fire here; it fires from FireInput in ApplyMovement, so a
                // command echoed by the server does not fire it twice.
                if (!IsOneAndOnlyPlayerShip)
                {
                    Fire();
                }
                break;
            case eCommand.Destroy:
            // All three destroy commands share one path, and the command value tells
            // ObjectDestroyed whether it was a plain kill, a collision or a bounce-buff collision.
            case eCommand.DestroyCollision:
            case eCommand.DestroyCollisionBounceBuff:
                ObjectDestroyed(occ.KillersId, occ.Command);
                break;
            case eCommand.SyncClients:
                ApplySync(occ);
                break;
            default:
                LogHandler.LogWarning($"SpaceObject {SpaceObjectId} ignoring command {occ.Command}");
                break;
        }
    }

    void ApplyMovement(ObjectControlCommand occ)
    {
        HandleThruster(occ.ThrusterState, occ.RotateRightInput, occ.RotateLeftInput);
        // Pressing right alone gives Right, left alone gives Left, and both or neither give None.
        Rotate(occ.RotateRightInput == occ.RotateLeftInput ? RotationDirection.None : (occ.RotateRightInput ? RotationDirection.Right : RotationDirection.Left));
        if (rotateSpeed != 0)
        {
            // rotateSpeed is an amount per fixed step. Scaling it by deltaTime over fixedDeltaTime
            // converts it to the current frame's time, which is a factor of 1 when this runs in a
            // fixed step.
            SetAngle(GetRotation() - rotateSpeed * Time.deltaTime / Time.fixedDeltaTime);
        }

        // Boost needs fuel left. The meter drains per second scaled by deltaTime and stops at 0,
        // after which boosting turns off on the next command.
        boosting = occ.BoostInput && boostMeter > 0;
        if (boosting)
        {
            boostMeter = Mathf.Max(0, boostMeter - GameParameters.ShipBoostInfo.UsagePerSecond * Time.deltaTime);
            lastBoostTime = Time.fixedTime;
        }

        // Forward thrust or boost gives full thrust of 1. Otherwise reverse gives a negative
        // fraction, so 40 percent gives -0.4. With neither input, thrust is 0 and the velocity is
        // left unchanged, so the ship drifts.
        float thrust = occ.ThrusterState == ThrusterStateEnum.STRAIGHT || boosting ? 1f : (occ.ReverseInput ? -GameParameters.ShipReversePercentage / 100f : 0f);
        if (thrust != 0)
        {
            // Example: a max speed of 10 with a boost modifier of 1.5 gives 15, and a 20 percent
            // thrust buff raises that to 18. The clamp below keeps the direction and only shortens
            // the vector.
            float maxSpeed = GameParameters.ShipMaxSpeed * (boosting ? GameParameters.ShipBoostInfo.MaxSpeedModifier : 1f);
            if (Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffThrustSpeed))
            {
                maxSpeed *= 1 + GameParameters.BuffMaxSpeedPercentIncrease / 100f;
            }
            Vector2 newVelocity = GetVelocity() + (Vector2)transform.up * (thrust * GameParameters.ShipThrustSpeed * Time.deltaTime);
            SetVelocity(newVelocity.magnitude > maxSpeed ? newVelocity.normalized * maxSpeed : newVelocity);
        }

        if (occ.FireInput && IsOneAndOnlyPlayerShip)
        {
            Fire();
        }
    }

    void ApplyPositionEntry(AllShipsPositionsClass entry)
    {
        SetPosition(entry.Position);
        SetAngle(entry.Angle);
        SetVelocity(entry.Velocity);
        SetSpin(entry.Spin);
        SetHealth(entry.Health);
        shield = entry.Shields;
        energy = entry.Energy;
        energyEarned = entry.EnergyEarned;
        GodMode = entry.GodMode;
        boosting = entry.Boosting;
        HandleThruster(entry.ThrusterState);
        // A snapshot weapon of None keeps the current weapon.
        if (entry.Weapon != WeaponSelectedEnum.None)
        {
            Weapon = entry.Weapon;
        }
        Ship ship = this as Ship;
        // Buffs are copied only when the array lengths match. The inventory becomes a new list, so
        // the object does not share the snapshot's list.
        if (ship != null && entry.Buffs != null && entry.Buffs.Length == ship.Buffs.Length)
        {
            Array.Copy(entry.Buffs, ship.Buffs, entry.Buffs.Length);
            ship.NextBuffSlot = entry.NextBuffSlot;
            if (entry.BuffsInventory != null)
            {
                ship.BuffInventory = new List<Buff.BuffType>(entry.BuffsInventory);
            }
        }
    }

    void ApplySync(ObjectControlCommand occ)
    {
        if (myType == SpaceObjectType.Asteroid)
        {
            // A change entry for this asteroid takes precedence over the dead list. A Destroyed
            // state, or an id found only in DeadAsteroids, destroys the asteroid with killer id
            // -3.
            if (occ.AsteroidsChanges != null && occ.AsteroidsChanges.TryGetValue(SpaceObjectId, out SpaceObjedctStatusClass change))
            {
                if (change.State == SpaceObjedctStatusClass.AsteroidState.Destroyed)
                {
                    ObjectDestroyed(-3, eCommand.Destroy);
                    return;
                }
                if (!gameObject.activeSelf)
                {
                    ActivateSpaceObject(true);
                }
                SetPosition(change.Position);
                SetScale(change.Scale);
                // While the game is paused, synced asteroids are placed but given no spin and no
                // velocity.
                SetSpin(GameController.PauseGame ? 0 : change.Spin);
                SetVelocity(GameController.PauseGame ? Vector2.zero : change.Velocity);
                SetHealth(change.Health);
            }
            else if (occ.DeadAsteroids != null && occ.DeadAsteroids.Contains(SpaceObjectId))
            {
                ObjectDestroyed(-3, eCommand.Destroy);
            }
            return;
        }

        if (myType == SpaceObjectType.Ship && occ.RespawnTimers != null && occ.RespawnTimers.TryGetValue(SpaceObjectId, out int seconds))
        {
            WaitingToRespawn = true;
            // The server sends seconds remaining, which become an absolute fixed time counted from
            // now.
            TimeToRespawn = Time.fixedTime + seconds;
        }

        if (occ.AllPositions == null || !occ.IsAllPositionValidForShip(SpaceObjectId))
        {
            return;
        }
        AllShipsPositionsClass entry = occ.AllPositions[SpaceObjectId];
        // The entry is marked used once read, so a later read of the same command sees it as
        // already used.
        occ.MarkThisAllPositionInvalid(SpaceObjectId);
        if (!gameObject.activeSelf)
        {
            // An inactive ship comes back only when all of these hold: it is waiting, the snapshot
            // has health above 0, ActiveShips shows it alive, and its timer has passed. Other
            // inactive objects ignore the snapshot.
            if (myType == SpaceObjectType.Ship && WaitingToRespawn && entry.Health > 0 && !HasShipBeenKilled(SpaceObjectId) && Time.fixedTime >= TimeToRespawn)
            {
                Respawned(entry);
            }
            return;
        }
        if (IsOneAndOnlyPlayerShip)
        {
            return; // our own ship is placed by local input; the server only echoes our reports
        }
        ApplyPositionEntry(entry);
    }

    void Respawned(AllShipsPositionsClass entry)
    {
        LogHandler.Log($"Ship {SpaceObjectId} back in play at {entry.Position}");
        // For our own ship, the synced health, shield and energy are replaced by full local
        // values, and the camera follows it again.
        ActivateSpaceObject(true);
        ApplyPositionEntry(entry);
        WaitingToRespawn = false;
        TimeToRespawn = -1;
        if (IsOneAndOnlyPlayerShip)
        {
            gameController.myPlayerAlive = true;
            gameController.CountDownToShipRespawn = 0;
            ResetHealth();
            ResetShield();
            ResetEnergy();
            gameController.ChangeCamera(SpaceObjectId);
        }
        gameController.UpdatePlayersAlive();
    }
    #endregion

    #region Damage and death
    /// <summary>
    /// Shield absorbs first (unless healthOnly), then health; the attacker is marked in combat and,
    /// when health is spent, credited with the kill.
    /// </summary>
    public void TakeDamage(float damage, int attackerId, bool healthOnly = false, bool collision = false, bool bounce = false, bool redZone = false, bool triblaster = false)
    {
        // Damage is ignored for indestructible objects, in god mode, and for inactive objects.
        if (!destructible || GodMode || !gameObject.activeSelf)
        {
            return;
        }
        // Self-damage does not put the object in combat. The attacker is stamped only when it is a
        // living ship.
        if (attackerId != SpaceObjectId)
        {
            TimeOfLastCombat = Time.fixedTime;
            if (Ship.IsShipAlive(attackerId))
            {
                gameController.AllSpaceGameObjects[attackerId].TimeOfLastCombat = Time.fixedTime;
            }
        }
        if (collision)
        {
            PlayCollisionSound(bounce);
        }
        if (redZone && Buff.IsBuffSlotted(SpaceObjectId, Buff.BuffType.BuffRedZone))
        {
            // Example: a 25 percent decrease turns 40 red-zone damage into 30.
            damage *= (100 - GameParameters.BuffRedZoneDamagePercentDecrease) / 100f;
        }
        if (!healthOnly && shield > 0)
        {
            // Example: a shield of 30 against 50 damage ends at 0 shield, and 20 damage goes on to
            // health.
            float absorbed = Mathf.Min(shield, damage);
            shield -= absorbed;
            damage -= absorbed;
        }
        // Partial damage rounds up, so 20.2 removes 21. Any damage at or above health removes
        // exactly the remaining health, so health lands on 0.
        int loss = damage >= health ? health : (int)Math.Ceiling(damage);
        health -= loss;
        LogHandler.Log($"SpaceObject {SpaceObjectId} took {loss} damage from {attackerId} (triblaster {triblaster}) health {health} shield {shield}");
        if (health <= 0)
        {
            health = 0;
            // The destroy command records whether the death came from a collision and whether the
            // bounce buff was involved.
            ObjectDestroyed(attackerId, collision ? (bounce ? eCommand.DestroyCollisionBounceBuff : eCommand.DestroyCollision) : eCommand.Destroy);
        }
    }

    void ObjectDestroyed(int killerId, eCommand cmd)
    {
        switch (myType)
        {
            case SpaceObjectType.Ship:
                ShipKilled(killerId, cmd);
                break;
            case SpaceObjectType.Asteroid:
                // A bounce-buff collision leaves the asteroid intact and only plays the bounce
                // sound.
                if (cmd == eCommand.DestroyCollisionBounceBuff)
                {
                    PlayCollisionSound(true);
                    break;
                }
                // Counted as a client destroy only for collisions, and only when asteroids are not
                // server-authoritative.
                DestroyedByClient = !GameParameters.bServerAuthorityAsteroids && cmd == eCommand.DestroyCollision;
                ((Asteroid)this).DestroyThisAsteroid(false);
                break;
            case SpaceObjectType.Freighter:
                // Only an active freighter is handled, so a repeated destroy does not credit the
                // killer twice. The killer's earned energy is capped at sShipMaxEnergyEarned.
                if (gameObject.activeSelf)
                {
                    if (Ship.IsShipPlayerOrAI(killerId) && gameController.AllSpaceGameObjects[killerId] != null)
                    {
                        SpaceObject killer = gameController.AllSpaceGameObjects[killerId];
                        killer.energyEarned = Mathf.Min(GameParameters.sShipMaxEnergyEarned, killer.energyEarned + GameParameters.sShipEnergyEarnedPerFreighterDestroyed);
                    }
                    DestroyedByClient = !GameParameters.bServerAuthorityFreighters;
                    SpawnDeathSound();
                    ActivateSpaceObject(false);
                }
                break;
            default:
                // Health crystals run their own destroy; any other type is removed for good.
                if (this is HealthCrystal crystal)
                {
                    crystal.DestroyCrystal();
                }
                else
                {
                    DestroySpaceObject(SpaceObjectId, killerId);
                }
                break;
        }
    }

    /// <summary>
    /// A ship dies once: the killer ship gets the kill and earned energy, the death goes into
    /// KillHistory and the kill feed, and our own death is reported to the server.
    /// </summary>
    void ShipKilled(int killerId, eCommand cmd)
    {
        // An inactive ship is already dead, which keeps kills and history from being counted
        // twice.
        if (!gameObject.activeSelf)
        {
            return;
        }
        if (!gameController.GameStarted)
        {
            ActivateSpaceObject(false); // the match is over: no kill to count
            return;
        }
        // Killing yourself is not counted as a kill.
        bool killedByShip = killerId != SpaceObjectId && Ship.IsShipPlayerOrAI(killerId);
        Ship killer = killedByShip ? gameController.AllSpaceGameObjects[killerId] as Ship : null;
        int[] kills = gameController.PlayerStats.PlayerKillsById;
        if (killedByShip)
        {
            kills[killerId]++;
            if (killer != null)
            {
                killer.energyEarned = Mathf.Min(GameParameters.sShipMaxEnergyEarned, killer.energyEarned + GameParameters.sShipEnergyEarnedPerKill);
            }
        }

        // Missing names become empty strings, so the messages and feed never hold null.
        string victimName = gameController.PlayerNames[SpaceObjectId] ?? string.Empty;
        string killerName = killedByShip ? gameController.PlayerNames[killerId] ?? string.Empty : string.Empty;
        KillFeedSimpleHandler.CauseOfDeath cause;
        string message;
        if (cmd == eCommand.DestroyCollisionBounceBuff)
        {
            cause = KillFeedSimpleHandler.CauseOfDeath.BuffedCollision;
            message = killedByShip ? $"Bounced to death by {killerName}" : "Bounced to death";
        }
        else if (cmd == eCommand.DestroyCollision || killerId == GameParameters.ShotByAsteroid || (killerId >= GameParameters.AsteroidStartIndex && killerId < GameParameters.AsteroidStartIndex + GameParameters.MaxAsteroids))
        {
            cause = KillFeedSimpleHandler.CauseOfDeath.Collision;
            // A ship that caused a collision keeps its name; other colliders are named as a
            // freighter or an asteroid.
            killerName = killedByShip ? killerName : (Freighter.IsFreighter(killerId) ? "a freighter" : "an asteroid");
            message = $"Crashed into {killerName}";
        }
        else if (killedByShip)
        {
            cause = KillFeedSimpleHandler.CauseOfDeath.Enemy;
            message = $"Killed by {killerName}";
        }
        else if (IsOutOfMap(GetPosition()))
        {
            cause = KillFeedSimpleHandler.CauseOfDeath.OutOfBounds;
            message = "Wandered too far";
        }
        else
        {
            cause = KillFeedSimpleHandler.CauseOfDeath.Zone;
            message = "Succumbed to the Zone";
        }
        LogHandler.LogWarning($"Ship {SpaceObjectId} {victimName} killed by {killerId} {killerName} cmd {cmd} cause {cause}");

        Ship victim = (Ship)this;
        gameController.KillHistory.Add(new KillInfo()
        {
            KillerId = killedByShip ? killerId : Math.Min(-1, killerId),
            KillerDisplayInfo = killer != null && killer.myDisplayInfo != null ? new ShipTemplate(killer.myDisplayInfo) : null,
            KillerDeathMessage = message,
            VictimId = SpaceObjectId,
            VictimDisplayInfo = victim.myDisplayInfo != null ? new ShipTemplate(victim.myDisplayInfo) : new ShipTemplate(),
            VictimKills = kills[SpaceObjectId]
        });
        if (KillFeedSimpleHandler.instance != null)
        {
            KillFeedSimpleHandler.instance.AddKillFeedMessage(victimName, killerName, cause);
        }

        // A ship killer's explosion key picks the death effect; for other causes it is null.
        SpawnDeathSound(killer?.myDisplayInfo?.ShipExplosionKey);
        ActivateSpaceObject(false);
        // In doom mode the ship does not wait to respawn, though the timer is still set.
        WaitingToRespawn = !gameController.DoomMode;
        TimeToRespawn = Time.fixedTime + GameParameters.TimeBetweenShipRespawn;
        if (gameController.ActiveShips != null && SpaceObjectId < gameController.ActiveShips.Length)
        {
            // ActiveShips keeps the killer id, which HasShipBeenKilled reads as "not alive".
            gameController.ActiveShips[SpaceObjectId] = killerId == GameParameters.PlayerNotSeenYetFromServer ? (int)ObjectStates.OnServerButInactiveDueToCollision : killerId;
        }
        if (IsOneAndOnlyPlayerShip)
        {
            gameController.myPlayerAlive = false;
            if (WaitingToRespawn)
            {
                gameController.CountDownToShipRespawn = GameParameters.TimeBetweenShipRespawn;
            }
            // Only our own ship reports its death to the server, with the same command and killer
            // id.
            gameController.TransmitOcc2Server(new ObjectControlCommand(SpaceObjectId, cmd, killerId));
        }
        gameController.UpdatePlayersAlive();
    }

    /// <summary>
    /// Removes the object for good and frees its slot.
    /// </summary>
    public static void DestroySpaceObject(int SpaceObjectId, int killerId)
    {
        // An empty slot means the object is already gone, and nothing happens.
        SpaceObject so = gameController.AllSpaceGameObjects[SpaceObjectId];
        if (so == null)
        {
            return;
        }
        LogHandler.Log($"DestroySpaceObject {SpaceObjectId} {so.myType} by {killerId}");
        // The slot is cleared before Destroy, so lookups by id see it as empty from now on.
        gameController.AllSpaceGameObjects[SpaceObjectId] = null;
        Destroy(so.gameObject);
    }

    /// <summary>
    /// True when ActiveShips holds anything but the alive mark for the ship: a killer id, or a death
    /// the client assumed, or when the slot holds no ship. Before any sync only a ship that is not alive counts.
    /// </summary>
    public static bool HasShipBeenKilled(int SpaceObjectId)
    {
        int[] activeShips = gameController?.ActiveShips;
        if (activeShips == null || SpaceObjectId < 0 || SpaceObjectId >= activeShips.Length)
        {
            // With no ActiveShips or an id outside the array, the answer falls back to
            // Ship.IsShipAlive.
            return !Ship.IsShipAlive(SpaceObjectId);
        }
        return activeShips[SpaceObjectId] != (int)ObjectStates.OnServerAndAlive || gameController.AllSpaceGameObjects[SpaceObjectId] == null;
    }
    #endregion
}
