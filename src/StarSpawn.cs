/*
 * Builds a grid of randomly chosen, randomly rotated star tiles across the map, as children of
 * this object. It runs only when parallax star version 1 is selected. Each frame the parent is
 * shifted by the followed ship's velocity divided by a near or far modifier. Tiles far from the
 * followed ship are deactivated to limit what is drawn.
 */
using UnityEngine;


using System.Collections.Generic;
using Assets.Scripts;

public class StarSpawn : MonoBehaviour
{

    public GameObject[] StarTilePrefabs;
    public float[] Rotations;

    public bool FarStars;
    /// <summary>
    /// Grid step between tiles, read from GameParameters in Start.
    /// </summary>
    float spacing;
    float ParallaxModifier;
    private Camera MainCamera;


    /// <summary>
    /// Every tile made by PlaceStarTiles; ManageStarList toggles them each frame.
    /// </summary>
    private List<GameObject> StarTiles = new List<GameObject>();

    void Awake()
    {
        LogHandler.Log("StarSpawn awake");

    }

    void Start()
    {
        LogHandler.Log("StarSpawn start");

        spacing = GameParameters.ParallaxStarSpacing;

        MainCamera = Camera.main;

        // Only version 1 uses this spawner; any other version, or stars being off, deactivates it.
        if (!GameParameters.SubsystemStars || GameParameters.ParallaxStarVersion != 1)
        {
            if (!GameParameters.SubsystemStars)
            {
                LogHandler.LogWarning("All StarSpawn disabled per GameParameters");
            }
            else
            {
                LogHandler.Log("StarSpawn V1 disabled");
            }

            gameObject.SetActive(false);
            return;
        }

        if (FarStars)
        {
            ParallaxModifier = GameParameters.ParallaxV1FarStarModifier;
        }
        else
        {
            ParallaxModifier = GameParameters.ParallaxV1NearStarModifier;
        }


        PlaceStarTiles();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameParameters.ParallaxStarVersion == 1)
        {
            // Exceptions are caught and logged, so a failure in one frame does not stop the next.
            try
            {
                if (GameController.instance.GameStarted && GameController.instance.CameraFollowID >= 0 && GameController.instance.AllSpaceGameObjects[GameController.instance.CameraFollowID] != null)
                {
                    if (GameParameters.SubsystemParallax)
                    {
                        ManageMovement();
                    }

                    ManageStarList();
                }
            }
            catch (System.Exception x)
            {
                LogHandler.LogError("StarSpawn exception " + x);
            }
        }
    }

    private void PlaceStarTiles()
    {
        LogHandler.Log("PlaceStarTiles()");
        // Starts one spacing beyond the left and bottom edges, so the first tile lands exactly on
        // the edge.
        float X = (GameParameters.MapSizeX + spacing) * -1;
        float Y = (GameParameters.MapSizeY + spacing) * -1;

        // Each pass places one tile, wraps to the next row or ends the grid; the count is only an
        // upper bound. With a 10 by 10 map and spacing 5, rows run from -10 to 10 with 5 tiles
        // each, which takes 31 passes out of a limit of 200.
        for (int i = 0; i < (GameParameters.MapSizeX + GameParameters.MapSizeY) * 10; i++)
        {
            float TilePosX = X + spacing;
            float TilePosY = Y + spacing;

            if (TilePosY > GameParameters.MapSizeY)
            {
                break;
            }
            else if (TilePosX > GameParameters.MapSizeX)
            {
                Y = Y + spacing;
                X = (GameParameters.MapSizeX + spacing) * -1;
            }
            else
            {

                // The int overload of Random.Range excludes its upper bound, so this gives an
                // index from 0 to Length - 1.
                float RandomChance = Random.Range(0, StarTilePrefabs.Length);

                if (RandomChance < StarTilePrefabs.Length)
                {
                    GameObject StarTile = Instantiate(StarTilePrefabs[(int)RandomChance], new Vector2(TilePosX, TilePosY), Quaternion.identity);
                    int RandomRot = Random.Range(0, Rotations.Length);
                    // The Z angle is picked at random from the Rotations array.
                    StarTile.transform.eulerAngles = new Vector3(StarTile.transform.rotation.x, StarTile.transform.rotation.y, Rotations[RandomRot]);
                    StarTile.transform.SetParent(gameObject.transform);
                    StarTiles.Add(StarTile);
                }

                X = TilePosX;
            }

        }
    }

    private void ManageMovement()
    {
        // If the followed object is null, Vector3.one is used as the velocity.
        Vector3 Vel = GameController.instance.AllSpaceGameObjects[GameController.instance.CameraFollowID]?.GetVelocity() ?? Vector3.one;

        // Dividing by the modifier makes the layer move a fraction of the ship's velocity each
        // frame.
        transform.Translate(Vel / ParallaxModifier);
    }

    private void ManageStarList()
    {
        Vector3 pos = GameController.instance.AllSpaceGameObjects[GameController.instance.CameraFollowID].gameObject.transform.position;
        foreach (GameObject starTile in StarTiles)
        {
            // Squared distances are compared so no square root is needed. With orthographicSize 10
            // and multiplier 4 the limit is 400, so tiles more than 20 units away are hidden.
            if ((pos - starTile.transform.position).sqrMagnitude > MainCamera.orthographicSize * MainCamera.orthographicSize * GameParameters.StarCameraSpaceMultiplier)
            {
                starTile.SetActive(false);
            }
            else
            {
                starTile.SetActive(true);
            }
        }
    }
}
