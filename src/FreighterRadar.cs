using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

/// <summary>
/// Uses a SpaceObject to determine if Player fighters are in range of a Freighter and turns on the appropriate image.
/// </summary>
/// <seealso cref="UnityEngine.MonoBehaviour" />
public class FreighterRadar : MonoBehaviour
{
    /// <summary>
    /// Images declared as public exposes them in the inspector.  They are assigned in the prefab which is not stored in resources.
    /// </summary>
    public Image NE;
    public Image NW;
    public Image SE;
    public Image SW;

    // Radar status colors
    private Color32 green;
    private Color32 red;
    private Color32 yellow;

    // True if image is to be active (made visible)
    private bool NEActive;
    private bool NWActive;
    private bool SEActive;
    private bool SWActive;

    //Distances squared
    private float NearDistanceSquared;
    private float FarDistanceSquared;
    private float DisappearDistanceSquared;


    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    /// <remarks>
    /// Debugging only
    /// </remarks>
    private void Awake()
    {
        LogHandler.Log("FreighterRadar awake");
        return;
    }

    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    /// <remarks>
    /// Sets colors and distances squared to values in GameParameters.  Computing distances once is less intensive than
    /// computing squareRoot on every frame.
    /// </remarks>
    void Start()
    {
        // Freighter inbound status indicators
        green = new Color32(100, 234, 163, 255);
        red = new Color32(234, 100, 100, 255);
        yellow = new Color32(232, 236, 83, 255);

        // Freighter inbound distances
        NearDistanceSquared = GameParameters.FreighterCloseDistance * GameParameters.FreighterCloseDistance;
        FarDistanceSquared = GameParameters.FreighterFarDistance * GameParameters.FreighterFarDistance;
        DisappearDistanceSquared = GameParameters.FreighterDisappearDistance * GameParameters.FreighterDisappearDistance;
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    /// <remarks>
    /// First checks to see if game has started/reset
    /// Then gets SpaceObject of Player's fighter
    /// Then calls ManageQuadrants() to check distances to freighters and manage radar states / images
    /// </remarks>
    void Update()
    {
        //We is controller game running
        if (GameController.instance.GameStarted && !GameController.instance.InPregame && GameController.instance.PlayerShipID >= 0)
        {
            //Get our player's fighter and see how close we are to a freighter
            SpaceObject playerSpaceObject = GameController.instance.AllSpaceGameObjects[GameController.instance.PlayerShipID];
            // AllSpaceGameObjects is indexed by PlayerShipID; the PlayerShipID >= 0 check above
            // keeps a negative id from reaching this lookup, and a null slot skips the radar
            // update for this frame.
            if (playerSpaceObject != null)
            {
                ManageQuadrants(playerSpaceObject.GetPosition());
            }
        }
    }

    /// <summary>
    /// Manages the quadrants.
    /// </summary>
    /// <param name="shipPosition">The ship position.</param>
    /// <remarks>
    /// Tracks whether image is visible or not, and sets accordingly.  If distance from all active freighter towards
    /// a radar image is outside of disappear distance, it is turned off.
    /// </remarks>
    void ManageQuadrants(Vector3 shipPosition)
    {
        // Flags are cleared every frame and only set again by a live freighter in range, so a
        // quadrant whose freighters died or left range is switched off at the end of this pass.
        NEActive = false;
        NWActive = false;
        SEActive = false;
        SWActive = false;

        // Set radar values high and assume freighter is outside of range
        float NEDist = Mathf.Infinity;
        float NWDist = Mathf.Infinity;
        float SEDist = Mathf.Infinity;
        float SWDist = Mathf.Infinity;

        // For each freighter
        for (int i = 0; i < GameParameters.MaxFreighters; i++)
        {
            // Get SpaceObject for the freighter
            int freighterIndex = i + GameParameters.FreighterStartIndex;
            // Freighters occupy MaxFreighters consecutive slots starting at FreighterStartIndex;
            // with a start index of 10 and 4 freighters, slots 10 to 13 are read.
            SpaceObject freighterSpaceObject = GameController.instance.AllSpaceGameObjects[freighterIndex];

            if (freighterSpaceObject != null && freighterSpaceObject.IsFreighterAlive())
            {
                // At this point we have a freighter that is alive

                // GameObject and distance setup
                GameObject freighter = freighterSpaceObject.gameObject;
                Vector3 direction = freighter.transform.position - shipPosition;
                // Squared distance is compared against squared thresholds to avoid a square root
                // per freighter per frame; a close distance of 100 becomes 10000.
                float distanceSquared = (freighter.transform.position - shipPosition).sqrMagnitude;

                // Find freighter quadrant
                if (distanceSquared <= DisappearDistanceSquared && direction.x >= 0 && direction.y >= 0)
                {
                    // North east quadrant
                    NEActive = true;
                    NE.enabled = true;

                    // If closest freighter so far
                    if (distanceSquared < NEDist)
                    {
                        // Green up to the near distance, yellow up to the far distance, red beyond
                        // that. This assumes Close < Far < Disappear in GameParameters; otherwise
                        // a band can never be reached.
                        if (distanceSquared <= NearDistanceSquared)
                        {
                            NE.color = green;
                        }
                        else if (distanceSquared > NearDistanceSquared && distanceSquared <= FarDistanceSquared)
                        {
                            NE.color = yellow;
                        }
                        else if (distanceSquared < DisappearDistanceSquared)
                        {
                            NE.color = red;
                        }
                        else
                        {
                            // Reached only when distanceSquared equals DisappearDistanceSquared
                            // exactly, since the outer test allows <= but the red band uses <. The
                            // image stays enabled from above but the flag turns it off at the end
                            // unless another freighter in this quadrant sets it again.
                            NEActive = false;
                        }

                        // Recorded even when the exact boundary case cleared the flag, so a
                        // farther freighter in this quadrant cannot recolour the image afterwards.
                        NEDist = distanceSquared;
                    }
                }
                else if (distanceSquared <= DisappearDistanceSquared && direction.x < 0 && direction.y >= 0)
                {
                    // North west quadrant
                    NWActive = true;
                    NW.enabled = true;

                    // If closest freighter so far
                    if (distanceSquared < NWDist)
                    {
                        if (distanceSquared <= NearDistanceSquared)
                        {
                            NW.color = green;
                        }
                        else if (distanceSquared > NearDistanceSquared && distanceSquared <= FarDistanceSquared)
                        {
                            NW.color = yellow;
                        }
                        else if (distanceSquared < DisappearDistanceSquared)
                        {
                            NW.color = red;
                        }
                        else
                        {
                            NWActive = false;
                        }

                        NWDist = distanceSquared;
                    }
                }
                else if (distanceSquared <= DisappearDistanceSquared && direction.x >= 0 && direction.y < 0)
                {
                    // South east quadrant
                    SEActive = true;
                    SE.enabled = true;

                    // If closest freighter so far
                    if (distanceSquared < SEDist)
                    {
                        if (distanceSquared <= NearDistanceSquared)
                        {
                            SE.color = green;
                        }
                        else if (distanceSquared > NearDistanceSquared && distanceSquared <= FarDistanceSquared)
                        {
                            SE.color = yellow;
                        }
                        else if (distanceSquared < DisappearDistanceSquared)
                        {
                            SE.color = red;
                        }
                        else
                        {
                            SEActive = false;
                        }

                        SEDist = distanceSquared;
                    }
                }
                else if (distanceSquared <= DisappearDistanceSquared && direction.x < 0 && direction.y < 0)
                {
                    // South west quadrant
                    SWActive = true;
                    SW.enabled = true;

                    // If closest freighter so far
                    if (distanceSquared < SWDist)
                    {
                        if (distanceSquared <= NearDistanceSquared)
                        {
                            SW.color = green;
                        }
                        else if (distanceSquared > NearDistanceSquared && distanceSquared <= FarDistanceSquared)
                        {
                            SW.color = yellow;
                        }
                        else if (distanceSquared < DisappearDistanceSquared)
                        {
                            SW.color = red;
                        }
                        else
                        {
                            SWActive = false;
                        }

                        SWDist = distanceSquared;
                    }
                }
            }
        }

        // If we are still not active it is because no freighters are in range, so 'turn' them all off
        if (!NEActive)
        {
            NE.enabled = false;
        }

        if (!NWActive)
        {
            NW.enabled = false;
        }

        if (!SEActive)
        {
            SE.enabled = false;
        }

        if (!SWActive)
        {
            SW.enabled = false;
        }
    }
}
