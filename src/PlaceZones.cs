/*
 * Owns the playfield's red zone and safe zone objects and the list of planned zone closures. Awake
 * picks the play zone's layer, registers the shared instance and clones the play zone as the safe
 * zone. Start then records the red zone's starting transform, which ResetRedZone restores.
 * CreateZoneClosureInfo fills the list that IsInFinalZone counts, so it must run first; it builds
 * each zone from a rule and nests it at a random spot inside the zone before. UpdateZones copies
 * red and safe zone transforms and ZoneTime from a RedZoneInfoClass.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;

public class PlaceZones : MonoBehaviour
{
    //PLAYFIELD
    public static PlaceZones instance;
    [SerializeField]
    Text gameInfoText;
    [SerializeField]
    GameObject playZone;
    [SerializeField]
    public GameObject redZone;
    [HideInInspector]
    public int currentZoneNumber = 0;
    bool noMoreZones = false;
    [HideInInspector]
    public bool zoneIsClosing = false;
    bool countingDownToZoneClosure = false;
    public GameObject safeZone;
    //LOCAL
    float scaleFactor;
    float closureStartTime;

    bool zoneInfoProcessed = true;
    List<ZoneClosureInfo> allZonesClosureInfo;

    /// <summary>
    /// Captured in Start and written back by ResetRedZone, undoing the move, rescale and
    /// unparenting done by CreateZoneClosureInfo.
    /// </summary>
    public Vector3 RedZoneStartGameScale;
    public Vector3 RedZoneStartGamePostion;
    public Transform RedZoneStartGameParent;
    public float ZoneTime;
    /// <summary>
    /// Sum over all rules of each rule's open time plus TimeBetweenZoneClosureStarts; three rules
    /// of 60 seconds with a 10 second gap give 210.
    /// </summary>
    public float TotalZoneClosureTimes;
    ZoneClosureInfo CurrentClosureInfo = null;

    bool FreightersSpawnedForThisZone = false;
    void Awake()
    {
        // The layer is set before the clone below is made, so the safe zone copy carries the same
        // layer.
        if (GameParameters.PlayZoneOnRadarOnly)
		{
            playZone.layer = (int)LayerMaskHandler.MyLayer.RadarOnly;
		}
        else
		{
            playZone.layer = (int)LayerMaskHandler.MyLayer.Ground;
        }

        LogHandler.Log("PlayZone awake");

        instance = this;
        zoneIsClosing = false;
        countingDownToZoneClosure = false;
        noMoreZones = false;
        CurrentClosureInfo = null;

        GetComponent<SpriteRenderer>().enabled = false;

        safeZone = Instantiate(playZone);
        safeZone.transform.localScale = Vector3.one;
        safeZone.transform.position = Vector3.zero;
    }

	private void OnDestroy()
	{
		instance = null;
	}

	void Start()
    {
        LogHandler.Log("PlaceZone Start");
        currentZoneNumber = 0;

        RedZoneStartGamePostion = redZone.transform.position;
        RedZoneStartGameScale = redZone.transform.localScale;
        RedZoneStartGameParent = redZone.transform.parent;

        zoneInfoProcessed = true;
        countingDownToZoneClosure = false;
        zoneIsClosing = false;
        FreightersSpawnedForThisZone = false;

    }
    void FixedUpdate()
    {
    }


    public bool IsInFinalZone()
	{
        // The last two planned zones count as final: with five rules the list holds five entries,
        // so this turns true once currentZoneNumber reaches 3.
        return currentZoneNumber >= (allZonesClosureInfo.Count - 2); 
	}

	public void ResetRedZone(bool SpawnZoneFreighters = false)
    {
        LogHandler.Log($"ResetRedZone from currentZoneNumber {currentZoneNumber} SpawnZoneFreighters {SpawnZoneFreighters}");

        // The safe zone goes back to the origin at a fixed 50 by 50 scale, not to the unit scale
        // given in Awake.
        safeZone.transform.position = Vector3.zero;
        safeZone.transform.localScale = new Vector3(50, 50, 1);

        redZone.transform.position = RedZoneStartGamePostion;
        redZone.transform.localScale = RedZoneStartGameScale;
        redZone.transform.SetParent(RedZoneStartGameParent);
            
        // Only this branch destroys freighters, one SpaceObject per slot from FreighterStartIndex
        // across MaxFreighters slots, and restarts zone numbering at 0.
        if (SpawnZoneFreighters)
        {
            for (int i = 0; i < GameParameters.MaxFreighters; i++)
            {
                int index = GameParameters.FreighterStartIndex + i;
                SpaceObject.DestroySpaceObject(index, -3);
            }
            FreightersSpawnedForThisZone = false;
            currentZoneNumber = 0;
        }
        countingDownToZoneClosure = false;
        zoneIsClosing = false;
        noMoreZones = false;
        CurrentClosureInfo = null;
        zoneInfoProcessed = true;

    }

    public void StartPlayfieldClosure()
	{
        LogHandler.Log("Starting Playfield Closure");
        // Freighter cleanup runs only once a zone has advanced; zoneInfoProcessed is cleared after
        // the reset because the reset itself sets it true.
        ResetRedZone(currentZoneNumber != 0);
        zoneInfoProcessed = false;
    }

    public void CreateZoneClosureInfo()
	{
        LogHandler.Log($" SetupZones");

        allZonesClosureInfo = new List<ZoneClosureInfo>();
        float mapWidth = GameParameters.MapSizeX;
        float mapHeight = GameParameters.MapSizeY;
        float hypo = Mathf.Sqrt(mapWidth * mapWidth + mapHeight * mapHeight);

        // Rule #0
        redZone.transform.position = Vector2.zero;
        // The red zone is scaled to the map diagonal, 500 for a 300 by 400 map, at the origin with
        // no parent.
        redZone.transform.localScale = new Vector3(hypo, hypo, 0);
        redZone.transform.parent = null;
        ZoneClosureInfo lastZone = null;
        TotalZoneClosureTimes = 0.0f;
        // Each rule's x is the zone size as a percent of the map and its y the open time in
        // seconds.
        for (int i = 0; i < GameParameters.RedZoneClosureRules.Length; i++)
        {
            lastZone = CreateRandomZone(lastZone, GameParameters.RedZoneClosureRules[i].x, GameParameters.RedZoneClosureRules[i].y);
            TotalZoneClosureTimes += GameParameters.RedZoneClosureRules[i].y + GameParameters.TimeBetweenZoneClosureStarts;
            allZonesClosureInfo.Add(lastZone);
        }
        LogHandler.Log($"TotalZoneClosureTimes {TotalZoneClosureTimes} ");
        CurrentClosureInfo = null;
        zoneInfoProcessed = false;
    }


    /// <summary>
    /// Worked case on a 400 by 300 map at 25 percent: size max(100, 75) = 100, radius 50. The first
    /// previous zone is a 400 square at the origin, radius 200, so maxOffset is 149 and each axis
    /// of the centre shifts independently by up to 149. A zone at least as large as the previous
    /// one gets maxOffset 0 and keeps its centre.
    /// </summary>
    ZoneClosureInfo CreateRandomZone(ZoneClosureInfo lastZone, float percentZone, float openTimeSeconds)
	{
        if (lastZone == null)
        { // Rule #0 -- we start with a zone covering the whole map
            float absoluteSize = Mathf.Max(GameParameters.MapSizeX, GameParameters.MapSizeY);
            lastZone = new ZoneClosureInfo
            {
                currentZoneCenterPoint = Vector3.zero,
                currentZoneScale = new Vector3(absoluteSize, absoluteSize, 0),
                OpenTime = 0,
            };
        }

        // rule #1 -- The next safe zone is a percentage of the map, placed randomly inside the last zone
        Vector3 lastScale = lastZone.currentZoneScale;

        float smallestZoneSize = Mathf.Max((GameParameters.MapSizeX * percentZone) / 100.0f, (GameParameters.MapSizeY * percentZone) / 100.0f);
        Vector3 zoneScale = new Vector3(smallestZoneSize, smallestZoneSize, 0);

        double newRadius = zoneScale.x / 2;
        double lastRadius = lastScale.x / 2;

        double diff = lastRadius - newRadius;
        float maxOffset = Mathf.Max(0, (float)diff - 1); // -1 is a safety width small amount to keep new zone inside the old zone;

        float x = UnityEngine.Random.Range(-maxOffset, maxOffset);
        float y = UnityEngine.Random.Range(-maxOffset, maxOffset);

        Vector2 zoneCenter = new Vector2(x + lastZone.currentZoneCenterPoint.x, y + lastZone.currentZoneCenterPoint.y);

        return new ZoneClosureInfo
        {
            currentZoneCenterPoint = zoneCenter,
            currentZoneScale = zoneScale,
            OpenTime = openTimeSeconds,
        };
    }


    void Closure()
    {
    }

    void SetupeNextSafeZone(Vector2 centerPoint, Vector3 scale)
	{
        safeZone.transform.localPosition = new Vector3(centerPoint.x, centerPoint.y, 0);
        safeZone.transform.localScale = scale;
    }

    public void UpdateZones(ObjectControlCommand.RedZoneInfoClass RedZoneInfo)
    {
        redZone.transform.localScale = RedZoneInfo.RedZoneScale;
        // Both zones take world positions here, while SetupeNextSafeZone writes the safe zone's
        // local position.
        redZone.transform.position = RedZoneInfo.RedZonePosition;

        safeZone.transform.localScale = RedZoneInfo.SafeZoneScale;
        safeZone.transform.position = RedZoneInfo.SafeZonePosition;

        ZoneTime = RedZoneInfo.ZoneTime;
    }

    public void SpawnFreighters()
	{
    }
}
