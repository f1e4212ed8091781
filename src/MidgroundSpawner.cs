/*
 * Builds a parallax midground of scattered decorative objects and slides its layers against the
 * followed ship's motion. Start creates one empty layer object per parallax modifier. SpawnObjects
 * then either places a random set of objects or replays a recorded list, parents each object to a
 * layer and records what it placed in MapDetails. Reading MapDetails before anything is recorded
 * starts a build, and a list assigned to MapDetails before a build is replayed instead of
 * randomised. Once a build has finished, FixedUpdate moves every layer by the ship's velocity,
 * scaled per layer.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts;

public class MidgroundSpawner : MonoBehaviour
{
    /// <summary>
    /// Every object placed by any build, kept across builds; random placement checks spacing
    /// against all of them.
    /// </summary>
    private List<GameObject> SpawnedObjects = new List<GameObject>();
    /// <summary>
    /// One layer parent per entry of the parallax modifier table, in the same order, so layer i
    /// moves by the ship velocity divided by modifier i.
    /// </summary>
    private List<GameObject> SpawnTemplates = new List<GameObject>();
    public GameObject[] MidgroundObjects;
    private float MapSizeX;
    private float MapSizeY;
    public bool PlaceholderMode;
    private Color placeholderColor;
    private Camera MainCamera;
    /// <summary>
    /// Set only at the end of a build; FixedUpdate moves nothing until then.
    /// </summary>
    private bool MapSetup;
    private List<MidgroundAssetInfo> mapDetails = null;

    /// <summary>
    /// The getter starts a build when the list is null. That build needs the layers from Start, or
    /// it returns early and the list stays null.
    /// </summary>
    public List<MidgroundAssetInfo> MapDetails
    {
        get
        {
            if (mapDetails is null)
            {
                SpawnObjects();
            }
            return mapDetails;
        }
        set { mapDetails = value; }
    }

    public static MidgroundSpawner instance;
    public GameObject SpawnTemplate;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // With the midground disabled the object is switched off before any layers exist, so any
        // later build returns early.
        if (!GameParameters.SubSystemMidground)
        {
            gameObject.SetActive(false);
            return;
        }

        MainCamera = Camera.main;
        MapSizeX = GameParameters.MapSizeX;
        MapSizeY = GameParameters.MapSizeY;

        foreach (float t in GameParameters.cMidgroundParallaxModifiers)
        {
            GameObject NewGo = Instantiate(SpawnTemplate, transform);
            NewGo.transform.parent = gameObject.transform;
            SpawnTemplates.Add(NewGo);
        }

        MapSetup = false;
    }

    void FixedUpdate()
    {
        var gameController = GameController.instance;
        if (MapSetup && gameController.GameStarted && Ship.IsShipAlive(gameController.CameraFollowID))
        {
            if (GameParameters.cMidgroundParallaxOn)
            {
                ManageMovement();
            }
        }
    }

    public void SpawnObjects()
    {
        LogHandler.Log("MidgroundSpawner building map");
        // No layers means Start has not run yet or found no modifiers, so the build stops here
        // with MapDetails null and MapSetup false.
        if (SpawnTemplates.Count == 0)
        {
            return;
        }
        var details = new List<MidgroundAssetInfo>();
        // Reads the field rather than the property, because the getter on a null list would call
        // this method again.
        var printMap = (mapDetails is not null) && (mapDetails.Count > 0);
        // A replay uses the recorded length; otherwise the count is a random integer from the
        // configured minimum up to but not including the maximum.
        var cnt = printMap ? MapDetails.Count : Random.Range(GameParameters.MidgroundObjectCountMin, GameParameters.MidgroundObjectCountMax);
        for (var i = 0; i < cnt; i++)
        {
            int index = printMap ? MapDetails[i].Index : Random.Range(0, MidgroundObjects.Length);
            GameObject objectToSpawn = MidgroundObjects[index];

            if (PlaceholderMode)
            {
                placeholderColor = new Color(Random.Range(0.1f, 0.9f), Random.Range(0.1f, 0.9f), Random.Range(0.1f, 0.9f));
            }

            // Up to 100 tries to find a spot at least the minimum distance from every placed
            // object. If all of them fail, the object is dropped and not recorded. Replayed
            // entries skip the check, so they are placed on the first try.
            for (int j = 0; j < 100; j++)
            {
                // The float range spans the whole map from -MapSizeX to MapSizeX; the reversed
                // argument order does not change that span.
                var posX = printMap ? MapDetails[i].XPos : Random.Range(MapSizeX, -MapSizeX);
                var posY = printMap ? MapDetails[i].YPos : Random.Range(MapSizeY, -MapSizeY);
                var candidatePosition = new Vector3(posX, posY, 3);
                var tooClose = false;
                if (!printMap)
                {
                    foreach (GameObject spawnedObject in SpawnedObjects)
                    {
                        // Squared distances avoid a square root: with a minimum distance of 5, any
                        // object closer than 25 squared units counts as too close.
                        if ((candidatePosition - spawnedObject.transform.position).sqrMagnitude < GameParameters.MidgroundObjectMinDistance * GameParameters.MidgroundObjectMinDistance)
                        {
                            tooClose = true;
                        }
                    }
                }
                if (!tooClose)
                {
                    var rotation = printMap ? MapDetails[i].Rotation : Random.Range(0, 360);
                    GameObject newObject = Instantiate(objectToSpawn, candidatePosition, Quaternion.Euler(0, 0, rotation));
                    var initScale = newObject.transform.localScale;
                    var scale = printMap ? MapDetails[i].Scale : Random.Range(0.5f, 1.0f);
                    // Only x and y are scaled and the prefab's depth is kept, so a scale of 0.5
                    // turns a 2 by 2 sprite into 1 by 1.
                    newObject.transform.localScale = new Vector3(scale * initScale.x, scale * initScale.y, initScale.z);
                    SpawnedObjects.Add(newObject);
                    var mgAsset = newObject.GetComponent<MidgroundAsset>();
                    // A MidgroundAsset can narrow the allowed layers; a missing component or a
                    // value of -1 falls back to layer 1 up to the layer count.
                    var min = mgAsset?.MinLayer ?? -1;
                    if (min == -1)
                    {
                        min = 1;
                    }
                    var max = mgAsset?.MaxLayer ?? -1;
                    if (max == -1)
                    {
                        max = SpawnTemplates.Count;
                    }

                    // The int range excludes max, so with the defaults on four layers the result
                    // is 1, 2 or 3.
                    var renderingLayer = printMap ? MapDetails[i].Layer : Random.Range(min, max);

                    var mgSprite = newObject.GetComponent<SpriteRenderer>();
                    if (mgSprite != null)
                    {
                        mgSprite.sortingLayerName = "Midground";
                        // Sorting order follows the layer, so higher layers draw above lower ones
                        // within the Midground sorting layer.
                        mgSprite.sortingOrder = renderingLayer + 1;
                    }
                    // The layer number indexes SpawnTemplates directly, so a recorded or
                    // configured layer must be below the layer count.
                    newObject.transform.parent = SpawnTemplates[renderingLayer].transform;
                    if (PlaceholderMode)
                    {
                        newObject.GetComponent<SpriteRenderer>().color = placeholderColor;
                    }
                    // The record holds exactly the fields a replay reads back, so a later build
                    // from this list reproduces the same objects.
                    details.Add(new MidgroundAssetInfo
                    {
                        Index = index,
                        XPos = posX,
                        YPos = posY,
                        Rotation = rotation,
                        Scale = scale,
                        Layer = renderingLayer
                    });
                    break;
                }
            }
        }

        MapDetails = details;
        MapSetup = true;
    }
    void ManageMovement()
    {
        var game = GameController.instance;
        var shipVelocity = Vector3.one;
        // With no followed object, every layer moves by one unit on each axis per step.
        if (game.AllSpaceGameObjects[game.CameraFollowID] != null)
        {
            shipVelocity = game.AllSpaceGameObjects[game.CameraFollowID].GetVelocity();
        }
        for (var i = 0; i < SpawnTemplates.Count; i++)
        {
            // Dividing by the modifier makes layers with larger modifiers move less. With velocity
            // (4, 0, 0), a modifier of 2 moves the layer 2 units right each fixed step, and a
            // modifier of 4 moves it only 1.
            SpawnTemplates[i].transform.Translate(shipVelocity / GameParameters.cMidgroundParallaxModifiers[i]);
        }
    }

    void ManageMidgroundList()
    {
        var game = GameController.instance;
        Vector3 shipPos = game.AllSpaceGameObjects[game.CameraFollowID].gameObject.transform.position;

        foreach (GameObject spawnedObject in SpawnedObjects)
        {
            if ((shipPos - spawnedObject.transform.position).sqrMagnitude > MainCamera.orthographicSize * MainCamera.orthographicSize * GameParameters.StarCameraSpaceMultiplier)
            {
                if (spawnedObject.activeSelf)
                {
                    spawnedObject.SetActive(false);
                }
            }
            else
            {
                if (!spawnedObject.activeSelf)
                {
                    spawnedObject.SetActive(true);
                }
            }
        }
    }
}
