/*
 * Drives the radar overlay for the ship the camera follows. Update does nothing until the followed
 * id is valid, the game has started outside pregame, and both PlaceZones zones exist. It then
 * widens the radar camera while a radar buff is slotted and shows the safe-zone pointer and
 * distance meter only while the ship is outside the safe zone. A bounty pointer, tinted by
 * distance, appears when the bounty subsystem is on and that ship lives. RotationForPointer turns
 * a target position into a Z angle and meter text, and the mask spins at a rate set by
 * RotationSpeed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;

public class Radar : MonoBehaviour
{
    public Camera RadarCamera;
    public float RotationSpeed;
    public GameObject PointerObject;
    public GameObject BountyPointerObject;
    private Image BountyPointerImage;
    public Sprite BountyPointerRed;
    public Sprite BountyPointerYellow;
    public Sprite BountyPointerGreen;
    public GameObject MaskImage;
    public GameObject RenderTexture;
    public RawImage FinalCompositeTexture;
    public Text DistanceMeter;

    /// <summary>
    /// Holds the distance from the latest RotationForPointer call, in the units shown on the meter.
    /// </summary>
    public float MilesAwayFromZone = 0;



    private RectTransform maskRect;
    private GameObject player;
    private Ship playerShip;

    public static Radar instance;

    float OriginalRadarFOV;
    GameController gameController;

    /// <summary>
    /// Squared thresholds let Update compare against SqrMagnitude without taking a square root.
    /// </summary>
    float NearDistanceSquared;
    float FarDistanceSquared;

    private void Awake()
	{
        LogHandler.Log("Radar Awake");
        instance = this;

        NearDistanceSquared = GameParameters.FreighterCloseDistance * GameParameters.FreighterCloseDistance;
        FarDistanceSquared = GameParameters.FreighterFarDistance * GameParameters.FreighterFarDistance;
    }

    // Start is called before the first frame update
    void Start()
    {
        gameController = GameController.instance;


        BountyPointerImage = BountyPointerObject.GetComponent<Image>();
        LogHandler.Assert(BountyPointerImage != null, "Mising Bounty pointer image");

        // The base size is kept so the buff can widen relative to it and Update can restore it
        // each frame.
        RadarCamera.orthographicSize = GameParameters.cRadarBaseFov;
        OriginalRadarFOV = RadarCamera.orthographicSize;

        RotationSpeed = GameParameters.RadarRotationSpeed;
        DistanceMeter.text = "";

        maskRect = MaskImage.GetComponent<RectTransform>();

        if (FinalCompositeTexture != null)
        {
            // Keeps the texture's colour and sets only alpha: an opacity of 60 percent gives 0.6.
            FinalCompositeTexture.color = new Color(FinalCompositeTexture.color.r, FinalCompositeTexture.color.g, FinalCompositeTexture.color.b, GameParameters.RadarOpacityPercent / 100.0f);
        }

    }

    // Update is called once per frame
    void Update()
    {
        // The id is range-checked here before it indexes AllSpaceGameObjects below.
        if (gameController.CameraFollowID >= gameController.AllSpaceGameObjects.Length)
		{
            return;
        }

        if (gameController.CameraFollowID < 0)
        {
            return;
        }

        if (gameController.AllSpaceGameObjects[gameController.CameraFollowID] == null)
        {
            return;
        }

        if (gameController.InPregame)
		{
            return;
		}

		if (!(gameController?.GameStarted ?? false))
		{
                return;
		}

        if (PlaceZones.instance.redZone == null ||  PlaceZones.instance.safeZone == null)
		{
            return;
		}

        player = gameController.AllSpaceGameObjects[gameController.CameraFollowID].gameObject;
        if(player == null)
        {
            return;
        }

        playerShip = player.GetComponent<Ship>();
        if (playerShip == null)
        {
            return;
        }

        // A slotted buff enlarges the view by 25 percent, so a base of 10 becomes 12.5; otherwise
        // the base is restored every frame, so losing the buff shrinks the view at once.
        if (Buff.IsBuffSlotted(gameController.CameraFollowID, Buff.BuffType.BuffRadarVisiblity))
        {
            GameParameters.cBuffRadarFovPercent = 25.0f;
            RadarCamera.orthographicSize = OriginalRadarFOV * (100.0f + GameParameters.cBuffRadarFovPercent) / 100.0f;
        }
        else
        {
            RadarCamera.orthographicSize = OriginalRadarFOV;
        }

        DistanceMeter.gameObject.SetActive(playerShip.IsOutsideOfSafeZone());
        PointerObject.SetActive(playerShip.IsOutsideOfSafeZone());

        int bountySpaceObjectId = gameController.BountySpaceObjectId;
        bool bElimination = GameParameters.bSubSystemBounty && Ship.IsShipAlive(bountySpaceObjectId);
        BountyPointerObject.SetActive(bElimination);

        GameObject safeCenterPoint = PlaceZones.instance.safeZone;
        // The safe-zone call runs first, so when a bounty is tracked the second call's distance is
        // what the meter and MilesAwayFromZone end up holding.
        Vector3 rotVector = RotationForPointer(safeCenterPoint.transform.position, true);
        PointerObject.transform.localEulerAngles = rotVector;

        if (bElimination)
        {
            Vector2 bountyPos = gameController.AllSpaceGameObjects[bountySpaceObjectId].GetPosition();
            rotVector = RotationForPointer(bountyPos, false);
            BountyPointerObject.transform.localEulerAngles = rotVector;

            //update the distancce to place pointer
            float distanceSQ = Vector2.SqrMagnitude(bountyPos - playerShip.GetPosition());
            Sprite pointerSprite = BountyPointerRed;
            // With near 100 and far 300, a ship 200 away gives 40000, above 10000 but within
            // 90000, so the pointer is yellow.
            if (distanceSQ <= NearDistanceSquared)
            {
                pointerSprite = BountyPointerGreen;
            }
            else if (distanceSQ <= FarDistanceSquared)
            {
                pointerSprite = BountyPointerYellow;
            }

            BountyPointerImage.sprite = pointerSprite;
        }

        // Turns by -360 × deltaTime / RotationSpeed degrees, one clockwise turn every
        // RotationSpeed seconds; a RotationSpeed of 4 gives 90 degrees per second.
        maskRect.Rotate(new Vector3(0, 0, 360.0f) * -(Time.deltaTime / RotationSpeed));

        // Forced back to no world rotation every frame, so it stays unrotated whatever its parents
        // do.
        RenderTexture.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Each call rewrites MilesAwayFromZone and the meter text for the distance from the player to
    /// the target, then returns the pointer's Z angle.
    /// </summary>
    Vector3 RotationForPointer(Vector2 targetPostion, bool toZoneEdge)
	{
        GameObject safeCenterPoint = PlaceZones.instance.safeZone;
        Vector2 dirPoint = (Vector2)player.transform.position;
        Vector2 dir = (targetPostion - dirPoint);
        float distance = Vector2.Distance(dirPoint, targetPostion);
        // For the safe zone, its world X scale is taken away from the distance, so the reading
        // drops toward the zone edge instead of its centre.
        if (toZoneEdge)
        {
            distance -= safeCenterPoint.transform.lossyScale.x;
        }

        // 1.0936 is yards per metre: a distance of 10 gives 10.936, shown as 10.9 Yards, and
        // negative values inside the edge show as 0.
        MilesAwayFromZone = distance * 1.0936f;
        DistanceMeter.text = Math.Max(0, Math.Round(MilesAwayFromZone, 1)).ToString("N1") + " Yards";
        // Atan2(x, y) measures from straight up, positive to the right; negating it matches
        // Unity's counter-clockwise Z. A target due right gives -90, wrapped to 270, and one due
        // left gives 90.
        float angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg * -1.0f;
        float angleRight = (angle < 0) ? 360f + angle : angle;

        return new Vector3(0, 0, angleRight);
    }
}
