/*
 * A crystal is built or updated from the server's status by CreateCrystal, which reuses the
 * crystal already stored under its id in the controller's object table or instantiates the prefab
 * there. CreateCrystal then copies in position, deadliness, timing and killer id. When a live ship
 * touches a crystal, the ship takes damage credited to KillerId if the crystal is deadly, and is
 * healed up to its MaxHealth if not; the crystal then deactivates itself. The implicit conversion
 * turns a crystal back into a status, and null stays null.
 */
using Assets.Scripts;
using UnityEngine;
using static Assets.Scripts.ObjectControlCommand;

/// <summary>
/// A crystal the server drops in space: it heals the ship that picks it up, or hurts it once it has
/// turned deadly.
/// </summary>
public class HealthCrystal : SpaceObject
{
    public bool Deadly;
    /// <summary>
    /// These defaults hold only until CreateCrystal copies in the server's values.
    /// </summary>
    public float TimeToBecomeDeadly = -1;
    public int KillerId = -3;

    void Awake()
    {
        myType = SpaceObjectType.Null;
        destructible = false;
        SpaceObjectAwake();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        Ship ship = collision.GetComponentInParent<Ship>();
        if (ship == null || !Ship.IsShipAlive(ship.SpaceObjectId))
        {
            return;
        }
        if (Deadly)
        {
            ship.TakeDamage(GameParameters.HealthCrystalDamageValue, KillerId, true);
        }
        else
        {
            // Healing is capped. At 80 of 100 health with a crystal value of 30, health becomes
            // min(100, 110) = 100.
            ship.SetHealth(Mathf.Min(ship.MaxHealth, ship.GetHealth() + GameParameters.HealthCrystalValue));
        }
        LogHandler.Log($"Crystal {SpaceObjectId} picked up by ship {ship.SpaceObjectId} deadly {Deadly}");
        ActivateSpaceObject(false); // gone here, and not made again by snapshots sent before the server heard of it
    }

    public static void CreateCrystal(CrystalStatusClass status, int SpaceObjectId)
    {
        // When the slot is empty or holds a non-crystal, the cast gives null and a new crystal
        // replaces whatever is in that slot.
        HealthCrystal crystal = gameController.AllSpaceGameObjects[SpaceObjectId] as HealthCrystal;
        Vector2 position = new Vector2(status.x, status.y);
        if (crystal == null)
        {
            crystal = Instantiate(gameController.HealthCrystalPrefab, position, Quaternion.identity);
            crystal.SpaceObjectId = SpaceObjectId;
            gameController.AllSpaceGameObjects[SpaceObjectId] = crystal;
        }
        crystal.SetPosition(position);
        crystal.Deadly = status.Deadly;
        crystal.TimeToBecomeDeadly = status.TimeToBecomeDeadly;
        crystal.KillerId = status.KillerId;
    }

    public void DestroyCrystal()
    {
        DestroySpaceObject(SpaceObjectId, KillerId);
    }

    public static implicit operator CrystalStatusClass(HealthCrystal crystal)
    {
        return crystal == null ? null : new CrystalStatusClass(crystal.GetPosition(), crystal.Deadly, crystal.TimeToBecomeDeadly, crystal.KillerId);
    }
}
