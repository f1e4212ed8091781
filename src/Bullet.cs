/*
 * A projectile space object fired from a ship. On start it flies along its up direction at
 * ShipBulletSpeed, is destroyed after ShipBulletLifeSpan, and sets up its ion trail from default
 * settings merged with per-type overrides. On its first trigger contact with a live space object
 * other than its creator, it damages that object on the creator's behalf, plays a hit effect and a
 * type-dependent sound, and marks player ships as targeted by the creator. It then moves to the
 * hidden layer and is destroyed five seconds later, which keeps its own AudioSource, the one
 * playing the hit sound, alive meanwhile.
 */
using Assets.Scripts;
using UnityEngine;

/// <summary>
/// A null field means "not set". This lets an override replace only the fields it supplies, and
/// hard-coded fallbacks fill whatever is still null.
/// </summary>
public struct BulletIonTrailSettings{
    public float? YPosition { get; set; }
    public float? StartWidth { get; set; }
    public float? Time { get; set; }
    public Color32? Color { get; set; }
}

public class Bullet : SpaceObject
{
    public bool ShotFromTriblaster;
    public int MyCreatorId = -1;
    public int BulletId;
    /// <summary>
    /// Static counter that gives each bullet a distinct BulletId in creation order; the id appears
    /// in log messages.
    /// </summary>
    static int NextBulletId;

    void Awake()
    {
        myType = SpaceObjectType.Bullet;
        SpaceObjectAwake();
        destructible = false;
        SpaceObjectId = -3;
        BulletId = NextBulletId++;
        myRB = GetComponent<Rigidbody2D>();
        myAS = GetComponent<AudioSource>();
        myAS.spatialBlend = 1.0f; // Full Spatial Blend
    }

    // Use this for initialization
    void Start()
    {
        SpaceObjectStart();
        myRB.velocity = transform.up * GameParameters.ShipBulletSpeed;
        // Unity destroys the bullet after its lifespan even if it never hits anything.
        Destroy(gameObject, GameParameters.ShipBulletLifeSpan);

        InitializeIonTrail();
    }

    // Update is called once per frame
    void Update()
    {
        // Copies the transform into the base-class location and angle before the shared
        // SpaceObjectUpdate runs.
        location = transform.position;
        angle = transform.rotation.eulerAngles.z;
        SpaceObjectUpdate();
    }

    void OnDestroy()
    {
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // ObjectUsedUp ensures that only the first qualifying contact takes effect, because the
        // bullet lingers for five seconds afterward.
        if (!ObjectUsedUp)
        {
           // The SpaceObject is searched on the collider first, then its parents, then its
           // children.
           SpaceObject CollisionSO = collision.GetComponent<SpaceObject>();
            if (CollisionSO == null)
            {
                CollisionSO = collision.GetComponentInParent<SpaceObject>();
            }
            if (CollisionSO == null)
            {
                CollisionSO = collision.GetComponentInChildren<SpaceObject>();
            }
            if (CollisionSO != null)
            {
                // Dead ships are passed through without consuming the bullet, while non-ship
                // objects always count as hits.
                if ((CollisionSO.myType != SpaceObjectType.Ship) || (Ship.IsShipAlive(CollisionSO.SpaceObjectId)))
                {
                    if (CollisionSO.SpaceObjectId == MyCreatorId)
                    {
                        // Ignore hitting your creator
                        return;
                    }
                    // If the creator is no longer alive, the bullet is still consumed but deals no
                    // damage and plays nothing.
                    if (Ship.IsShipAlive(MyCreatorId))
                    {
                        // Cause whatever effect on object
                        PlayBulletHitAnimation();
                        PlayHitSound(CollisionSO);
                        CollisionSO.TakeDamage(damage, MyCreatorId, false, false, false, false, ShotFromTriblaster);
                        // Flag this was shot by you. Need to be really carefull to
                        // Not assign target to server ships
                        if ((CollisionSO.gameObject.layer == (int)GameController.Layers.Players) && (CollisionSO.myType == SpaceObjectType.Ship) &&
                                (SpaceObject.gameController.AllSpaceGameObjects[MyCreatorId] != null))
                        {
                            ((Ship)CollisionSO).MyTarget = SpaceObject.gameController.AllSpaceGameObjects[MyCreatorId];
                            ((Ship)CollisionSO).LastTimeShot = Time.fixedTime;
                        }
                    }
                    else
                    {
                        LogHandler.Log("bullet " + BulletId + "  hitting " + CollisionSO.SpaceObjectId + " ignored from destroyed ship " + MyCreatorId);
                    }
                    // Moving the bullet and its direct children to the Hidden layer hides it while
                    // the delayed Destroy runs.
                    gameObject.layer = (int)GameController.Layers.Hidden; // RenderDisabled _layer
                    foreach (Transform child in gameObject.transform)
                    {
                        child.gameObject.layer = gameObject.layer;
                    }
                    Destroy(gameObject, 5);
                    ObjectUsedUp = true;
                }
            }
            else
            {
                // A collider without any SpaceObject destroys the bullet immediately.
                Destroy(gameObject);
            }
        }
    }
    /// <summary>
    /// Ships with shield above 0 get the shield impact sound and otherwise the shields-down sound.
    /// A hit ship is also flagged as having made a noise until fixedTime plus
    /// AITimeShipHeardAfterNoise. Other object types play no sound.
    /// </summary>
    void PlayHitSound(SpaceObject so)
    {
        AudioClip HitSound = null;

        // Play impact sound
        switch (so.myType)
        {
            case SpaceObjectType.Ship:
                {
                    Ship s = (Ship)so;
                    HitSound = (s.GetShield() > 0) ? SoundsLibrary.Instance.ShieldsImpactSound : SoundsLibrary.Instance.ShieldsDownImpactSound;
                    s.MadeASound = true;
                    s.MadeASoundTimer = Time.fixedTime + GameParameters.AITimeShipHeardAfterNoise;
                }
                break;
            case SpaceObjectType.Freighter:
                {
                    LogHandler.Log("bullet hitting " + so.SpaceObjectId + " made freighter sound");
                    HitSound = SoundsLibrary.Instance.FreighterImpactSound;
                }
                break;
            case SpaceObjectType.Asteroid:
                {
                    HitSound = SoundsLibrary.Instance.ShipCollideAsteroid;
                }
                break;
        }
        if (HitSound != null)
        {
            if (myAS != null && myAS.enabled)
            {
                myAS.PlayOneShot(HitSound, PersistentData.VolumeLevel);
            }
            else
            {
                LogHandler.LogError("PlayHitSound in bullet had an issue");
            }
        }
    }
    void PlayBulletHitAnimation()
    {
        GameObject ShotExplosion = Instantiate(SpaceObject.gameController.BulletHitPrefab, this.transform.position, Quaternion.identity);
        ShotExplosion.transform.localScale = ShotExplosion.transform.localScale * GameParameters.BulletExplosionSizeMultiplier;
    }
    public Vector2 GetLocation()
    {
        return new Vector2(this.transform.position.x, this.transform.position.y);
    }

    public Vector2 GetDirection()
    {
        return transform.up;
    }

    /// <summary>
    /// The bullet type is read from the Animator's BulletType integer, and its Ship.BulletTypes
    /// name is used as the override key. For example, an override that sets only Color keeps the
    /// default's other fields; any field still null then falls back to a time of 0.5, white, y 0 or
    /// width 0.45.
    /// </summary>
    void InitializeIonTrail()
    {
        TrailRenderer IonTrail = GetComponentInChildren<TrailRenderer>();

        int bulletType = GetComponent<Animator>().GetInteger("BulletType");
        BulletIonTrailSettings Config = GameParameters.cBulletDefaultIonTrail;
        string BulletName = ((Ship.BulletTypes)bulletType).ToString();

        if (GameParameters.cBulletIonTrailOverrides.ContainsKey(BulletName))
        {
            BulletIonTrailSettings Override = GameParameters.cBulletIonTrailOverrides[BulletName];
            if (Override.Color != null)
            {
                Config.Color = Override.Color;
            }
            if (Override.YPosition != null){
                Config.YPosition = Override.YPosition;
            }
            if (Override.Time != null){
                Config.Time = Override.Time;
            }
            if (Override.StartWidth != null){
                Config.StartWidth = Override.StartWidth;
            }
        }   
        if (Config.Time == null){
            Config.Time = 0.5f;
        }
        if (Config.Color == null){
            Config.Color = new Color32(255, 255, 255, 255);
        }
        if (Config.YPosition == null){
            Config.YPosition = 0f;
        }
        if (Config.StartWidth == null){
            Config.StartWidth = 0.45f;
        }
        // The Color32 is converted to a Color with 0–1 channels for the material's _BaseColor
        // property.
        IonTrail.material.SetColor("_BaseColor", (Color)Config.Color.Value);
        IonTrail.transform.localPosition = new Vector3(IonTrail.transform.localPosition.x, (float)Config.YPosition, IonTrail.transform.localPosition.z);
        IonTrail.startWidth = (float)Config.StartWidth;
        IonTrail.time = (float)Config.Time;
    }
}
