using TMPro;
using UnityEngine;


public partial class SpaceObject : MonoBehaviour
{
    public enum SpaceObjectType
    {
        Ship,
        Bullet,
        Asteroid,
        /// <summary>
        /// SpaceObjectType values are compared in collision handling to pick the freighter and
        /// asteroid bounce behavior.
        /// </summary>
        Freighter,
        Buff,
        /// <summary>
        /// Null is a placeholder for assert checks.
        /// </summary>
        Null // hides null errors so i can assert
    };

    //Common ID for every SpaceObject, indexing an array in the Game Controller that contains all the objects
    public int SpaceObjectId;

    //Mass of the spaceObject, if < 0 then it will not be respectd in the newtonian model UniverseController.gryConstant
    public float myMass = -1f;

    //Velocity of the item 
    public Vector2 velocity = Vector2.zero;

    //Reference to the rigidbody component-- could use gameObject. Component someday
    public Rigidbody2D myRB;

    public bool ShipIsAIControlled;

    public SpaceObjectType myType;
    public bool HasSpectator = false; //needed for disabling spectator screen
    public bool ActivateAtStart;

    /// <summary>
    /// Bullets are fired with this reset to false so that each one counts its hit once.
    /// </summary>
    public bool ObjectUsedUp = false; // boolean to tell whether or not this bullet has been used

    //Pointer to the game controller, each child component is able to access the gamecontroller
    public static GameController gameController;

    //Amount of damage it will issue when fired
    public int damage;

    //Float that holds the current health, or durability of the object
    public int health;
    protected bool destructible;
    public AudioSource myAS;
    public GameObject warningTextObj;

    //current energy
    public int energy;
    public int MaxHealth;
    public int MaxEnergy;
    public int NaturalMaxEnergy;
    public int MaxShield;

    /// <summary>
    /// Rate of regeneration or decay of buffs. Buffs use % of a second for this timer.
    /// </summary>
    public float[] BuffTimers;

    /// <summary>
    /// An Active Buff is one that has been used by the player.
    /// Ask for the ID of who's buffed with a type with the SpaceObjectFrom the spaceObjectBuff Class
    /// You can check if there's a carried buff without a space object from spaceObjectBuff.
    /// </summary>
    public Buff.BuffType[] Buffs;

    public int IntelGroup = -1;
    public string DebugInfo;

    [SerializeField] private bool trackRelativeVelocity = false; //used for experimental land physics

    //---------------------
    [HideInInspector] public float angle = -99;
    [HideInInspector] public Vector2 location = new Vector2(-111, -111);
}
