using UnityEngine;
using System.Collections;
using Assets.Scripts;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using static Assets.Scripts.ObjectControlCommand;

// Class for a single freighter that changes his Sprite when damaged.
public class Freighter : SpaceObject
{
    private SpriteRenderer mySR;


    /// <summary>
    /// Index 0 is shown at the lowest health and the last index at full health.
    /// </summary>
    public Sprite[] ProgressiveDamageSprites; // 10 values representing 10% augmentation of damage

    private float TimeNextZoneCheck;  // Used to manage time test zone all zones

    public GameObject[] HealthSegments; // Five objects representing the vertical segments that light up at the bottom of the Ship"s sprite.

    // "Thrust Engine" animation objects. We use two strings to tigger animation stater and condition
    public GameObject[] ThrustAnims;  // thrust types
    public int ThrustType = 0; // Default to normal

    private int HealthSegmentIterator;
    private float CurrentHealth;
    private int SegmentAmount;
    private Animator[] ThrustAnimators;   // Animatory objects to set their thrust type

    public Transform HealthTagPosition;
    public GameObject HealthTagPrefab;
    private Nametag HealthTag; // Health is provided by showing the object id, don't confuse this with generic nametag
    private Text healthText;
    private GameObject HealthTagParentGameObject;
    private float TimeForNextHealthTagUpdate;

    private void Awake()
    {
        myRB = GetComponent<Rigidbody2D>();
        mySR = GetComponent<SpriteRenderer>();
        myAS = GetComponent<AudioSource>();
        myAS.spatialBlend = 1.0f;
        destructible = true;
        shield = 0;
        TimeNextZoneCheck = 0;
        myType = SpaceObjectType.Freighter;

        SpaceObjectAwake();
        TimeNextZoneCheck = Time.fixedTime;
    }

    private void Start()
    {
        SpaceObjectStart();

        // Guard against a known problem when the object is disabled, may need deeper investigation
        if (!myAS.enabled)
        {
            LogHandler.Log($"Trying to play spawn sound for disabled frieghter {SpaceObjectId}");
        }
        else
        {
            myAS.PlayOneShot(SoundsLibrary.Instance.FreighterSpawnSound, PersistentData.VolumeLevel);
        }

        // Integer division; for example, MaxHealth 100 with 5 segments gives 20 health per
        // segment.
        SegmentAmount = MaxHealth / HealthSegments.Length; // Calculate how much damage makes one bar blank.

        ThrustAnimators = new Animator[2];
        ThrustAnimators[0] = ThrustAnims[0].GetComponent<Animator>();
        ThrustAnimators[1] = ThrustAnims[1].GetComponent<Animator>();

        // The tag is a separate root object, not a child, so it does not rotate with the
        // freighter; OnDestroy removes it.
        HealthTagParentGameObject = Instantiate(HealthTagPrefab, HealthTagPosition.position, Quaternion.identity);
        HealthTagParentGameObject.SetActive(false);

        // Manage rigid body based on spawn zone
        SpawnStart();
    }

    private void Update()
    {
        location = transform.position;
        angle = transform.rotation.eulerAngles.z;

        // Single set up for our child sprites to follow our lead
        foreach (var animator in ThrustAnimators)
        {
            if (animator != null && animator.isActiveAndEnabled && animator.GetInteger("thrustType") != ThrustType
                && animator.GetInteger("thrustType") != ThrustType)
            {
                animator.SetInteger("thrustType", ThrustType);
            }
        }

        SpaceObjectUpdate(); // Base class generic updates
    }


    private void FixedUpdate()
    {
        // Health is sampled on the physics tick, so the segments and sprite follow fixed-step
        // timing.
        CurrentHealth = GetHealth(); // Note that this updates health from our parent class's mHealth member variable
        ManageHealthSegments();

    }

    // Update Nametag position after all updates, otherwise we run into frame lag
    public void LateUpdate()
    {
        // Health segmements may have been removed before 
        if (HealthTagParentGameObject != null && HealthTagPosition != null && gameObject.activeSelf)
        {
            // Ugly but show based on parent and state as we may find ourselves destroyed in the update loop
            HealthTagParentGameObject.SetActive(GameController.DisplayHealth && gameController.GameStarted);
            if (GameController.DisplayHealth && gameController.GameStarted)
            {
                // The parent position plus the local offset gives a point that ignores the
                // freighter's rotation; z -5 keeps the tag in front.
                HealthTagParentGameObject.transform.position = HealthTagPosition.parent.transform.position + HealthTagPosition.transform.localPosition;
                HealthTagParentGameObject.transform.position = new Vector3(HealthTagParentGameObject.transform.position.x,
                    HealthTagParentGameObject.transform.position.y, -5f);
                HealthTagParentGameObject.transform.rotation = Quaternion.identity; // Remove rotation
                HealthTagPosition.transform.rotation = Quaternion.identity;

                if (HealthTag == null)
                {
                    HealthTag = HealthTagParentGameObject.GetComponent<Nametag>();
                }

                // Throttle updates we don't need to constantly set it
                if (Time.fixedTime >= TimeForNextHealthTagUpdate)
                {
                    // The text is rebuilt at most once a second of fixed time.
                    TimeForNextHealthTagUpdate = Time.fixedTime + 1.0f;
                    var healthText = $"ID:{SpaceObjectId} H:{GetHealth()}";
                    if (healthText != HealthTag.myText.text)
                    {
                        HealthTag.myText.text = healthText;
                    }
                }
            }
        }
    }

    public static int CountActiveFreighter()
    {
        int activeFreighters = 0;
        for (int ii = 0; ii < GameParameters.MaxFreighters; ++ii)
        {
            int freightsIndex = ii + GameParameters.FreighterStartIndex;
            var freighter = gameController.AllSpaceGameObjects[freightsIndex];
            if (freighter != null && freighter.IsFreighterAlive())
            {
                activeFreighters++;
            }
        }
        return activeFreighters;
    }

    public static IEnumerable<SpaceObject> GetAllFreighters()
    {
        // Build an enumerable based on indexs and select all objects that are not null.  The result is a list of space objects for the sought after type.  
        return Enumerable.Range(GameParameters.FreighterStartIndex, GameParameters.MaxFreighters)
            .Select(n => gameController.AllSpaceGameObjects[n])
            .Where(n => n != null && n.IsFreighterAlive());
    }

    // Used to find a random freighter for chariting and player automated target selection
    public static int GetRandomFreighter()
    {
        int freightSelected = -1;
        int activeFreighters = CountActiveFreighter();
        // The value is a rank among live freighters; with zero live ones it is 0 and nothing
        // matches, so -1 is returned.
        int selection = UnityEngine.Random.Range(0, activeFreighters);
        for (int ii = 0; ii < GameParameters.MaxFreighters; ++ii)
        {
            int freightsIndex = ii + GameParameters.FreighterStartIndex;
            var freighter = gameController.AllSpaceGameObjects[freightsIndex];
            if (freighter != null && freighter.IsFreighterAlive())
            {
                // Post-decrement: rank 0 picks the first live freighter and rank 2 the third.
                if (selection-- == 0)
                {
                    freightSelected = freightsIndex; // Store the exact object id
                    break;
                }
            }
        }
        if (freightSelected < 0)
        {
            LogHandler.LogError($"GetRandomFreighter, No active freighters found! activeFreighters {activeFreighters} " );          
        }
        return freightSelected;

    }

    public static void CreateFreighter(int SpaceObjectId, Vector2 position, Vector2 velocity)
    {
        // Create freighter into game world supports both inital create and respawn with overload
        AllShipsPositionsClass allShipsPositionsClass = new AllShipsPositionsClass(position,
                (float)GameParameters.FreighterHealth,
                0, 0f,                                          // was vertical, but always 0 now
                0f, UnityEngine.Random.value * 360, velocity, ThrusterStateEnum.STRAIGHT, null, -1, WeaponSelectedEnum.None,
                0f, false, false, null);


        CreateFreighter(SpaceObjectId, allShipsPositionsClass);

    }

    public static void CreateFreighter(int SpaceObjectId, AllShipsPositionsClass freighterInfo)
    {
        // Allow us to set freighter on level start both as new and existing (if needed)
        GameObject freightergo = Instantiate(gameController.FreighterPrefab);
        // The prefab must carry a Freighter as its SpaceObject component, or this cast throws.
        Freighter freighter = (Freighter)freightergo.GetComponent<SpaceObject>();
        freighter.SpaceObjectId = SpaceObjectId;
        freighter.SetHealth(freighterInfo.Health);
        freighter.myType = SpaceObjectType.Freighter;
        freighter.SetSpin(freighterInfo.Angle);
        freighter.SetVelocity(freighterInfo.Velocity);
        freighter.SetPosition(freighterInfo.Position);

        // This is how we save it back in our view of the world
        gameController.AllSpaceGameObjects[SpaceObjectId] = freighter;
    }

    public override void SpawnDeathSound(string explosion = null)
    {
        GameObject theDeath = Instantiate(gameController.ShipDeathPrefab, transform.position, Quaternion.identity);
        float explosionScale = GameParameters.FreighterExplosionScale;
        theDeath.transform.localScale = new Vector3(explosionScale, explosionScale, explosionScale);

        AudioClip deathSound = SoundsLibrary.Instance.FreighterDeathSound;

        var deathSoundScript = theDeath.GetComponent<DeathSound>();

        if (deathSoundScript != null)
        {
            deathSoundScript.animationSpeed = GameParameters.FreighterExplosionSpeed;
            deathSoundScript.PlaySound(deathSound);
            deathSoundScript.PlayAnim(GameParameters.FreighterExplosionAnimation);
        }
    }

    private void ManageHealthSegments()
    {
        ManageDamageSprite();

        // At most one segment turns off per fixed step, so a large hit dims the bar over several
        // steps.
        int nextSegment = HealthSegmentIterator + 1;
        int healthLostForNextSegment = SegmentAmount * nextSegment;
        if (CurrentHealth < MaxHealth - healthLostForNextSegment)
        {
            // HealthSegmentIterator is not bounded against HealthSegments.Length.
            HealthSegments[HealthSegmentIterator].SetActive(false);
            HealthSegmentIterator += 1;
        }
    }

    // Changes the freighter visual damage.
    private void ManageDamageSprite()
    {
        if (ProgressiveDamageSprites == null || ProgressiveDamageSprites.Length == 0)
        {
            Debug.LogError("Freighter ProgressiveDamageSprites not set up");
            return;
        }

        var freighterHealth = GameParameters.FreighterHealth;

        // For example, health 55 of 100 with 10 sprites gives floor(5.5) - 1 = 4; the clamps keep
        // the index inside the array for zero or extra health.
        int spriteIndex = (int)Math.Floor(((CurrentHealth / freighterHealth) * ProgressiveDamageSprites.Length)) - 1;
        spriteIndex = Math.Max(0, spriteIndex);
        spriteIndex = Math.Min(spriteIndex, ProgressiveDamageSprites.Length - 1);

        mySR.sprite = ProgressiveDamageSprites[spriteIndex];
    }

    public override void HandleThruster(ThrusterStateEnum thrusterState, bool rotateRight = false, bool rotateLeft = false)
    {
    }

    public static void PauseAll(bool pause)
    {
        for (int ii = 0; ii < GameParameters.MaxFreighters; ++ii)
        {
            int freightsIndex = ii + GameParameters.FreighterStartIndex;
            var freighter = gameController.AllSpaceGameObjects[freightsIndex];
            if (freighter != null)
            {
                if (pause )
                {
                    // Zero out the velocity
                    freighter.SetVelocity(Vector2.zero);
                }
                else
                {
                    // Hack set up minime random velocity maybe not needed, but otherwise they are flying sideways
                    float xSpeed = UnityEngine.Random.Range(-10, 10);
                    float ySpeed = UnityEngine.Random.Range(-10, 10);

                    freighter.SetVelocity(new Vector2(xSpeed, ySpeed));
                }
            }
        }
    }

    // Actiavate / deactivate our object in the world
    protected override void OnActivate(bool activate)
    {
        // Defer to spawning logic
    }

    public static bool IsFreighter(int SpaceObjectId)
    {
        // The freighter ids form the half-open range from FreighterStartIndex up to
        // FreighterStartIndex + MaxFreighters.
        return (SpaceObjectId >= GameParameters.FreighterStartIndex && SpaceObjectId < (GameParameters.FreighterStartIndex + GameParameters.MaxFreighters));
    }

    public static bool IsFreighterAlive(int SpaceObjectId)
    {
        // A freighter counts as alive only while its GameObject is active.
        return (IsFreighter(SpaceObjectId) && SpaceObject.gameController.AllSpaceGameObjects[SpaceObjectId] != null && SpaceObject.gameController.AllSpaceGameObjects[SpaceObjectId].gameObject.activeSelf);
    }

    public void OnDestroy()
    {
        if (HealthTagParentGameObject != null)
        {
            Destroy(HealthTagParentGameObject);
        }
    }
}
