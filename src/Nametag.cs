/*
 * Keeps a name label above a ship in step with its text and the player's standing. Each frame it
 * hides the background while the text is empty, moves any inline sprite that has slipped down, and
 * shows kill and win badges looked up by the ship id in mySpaceObjectId. Callers switch between
 * the placement look, which adds a skull sprite and an outline, and the default look. Objects
 * whose name contains HealthTag skip all badge handling.
 */
using TMPro;
using UnityEngine;
using Assets.Scripts;

public class Nametag : MonoBehaviour
{
    public TMP_Text myText;
    public GameObject myBackground;
    public GameObject myOutline;

    public GameObject myBadgeRewardKillsGameObject;
    public SpriteRenderer myBadgeRewardKillsSprite;

    public GameObject myBadgeRewardWinsGameObject;
    public SpriteRenderer myBadgeRewardWinsSprite;

    [Header("Following Section may be unused?")]
    public Vector2 BgDefaultScale;
    public Vector2 BgSkullScale;
    public Vector2 BgSkullPosition;

    [Header("Following Section Overidden by Playfab")]
    public Color DefaultTextColor;
    public Color DefaultBgColor;
    public Color[] TextColors;
    public Color BgColor;
    /// <summary>
    /// Found in Awake among the background's children; both colour methods write to it.
    /// </summary>
    private SpriteRenderer BgSr;
    public GameObject ClashForCashIcon;
    public Sprite[] RewardKillBadges;
    public Sprite[] RewardWinsBadges;

    private bool IsHealthTag;
    /// <summary>
    /// Stays -1 until assigned, and while it is negative no badges are shown.
    /// </summary>
    public int mySpaceObjectId = -1;
    /// <summary>
    /// Indexed by placing, so placings 0 to 2 map to these three entries; the placement colour
    /// table is indexed the same way.
    /// </summary>
    private string[] SkullStrings = new string[] { "GoldSkull", "SilverSkull", "BronzeSkull" };

    void Awake()
    {
        BgSr = myBackground.GetComponentInChildren<SpriteRenderer>();
        if (BgSr == null)
        {
            LogHandler.LogError("Nametag missing sprite renderer");
        }
        mySpaceObjectId = -1;
        IsHealthTag = name.Contains("HealthTag");
        if (IsHealthTag)
        {
            LogHandler.Log("Health tag Awake");
        }
    }

    void Start()
    {
        if (!IsHealthTag)
        {
            LogHandler.Assert(myBadgeRewardKillsGameObject != null && myBadgeRewardWinsGameObject != null,
                $"Missing myBadgeRewardWinsGameObject or myBadgeRewardKillsGameObject {mySpaceObjectId}");
            myBadgeRewardKillsSprite = myBadgeRewardKillsGameObject.GetComponent<SpriteRenderer>();
            myBadgeRewardWinsSprite = myBadgeRewardWinsGameObject.GetComponent<SpriteRenderer>();
            LogHandler.Assert(myBadgeRewardKillsSprite != null && myBadgeRewardWinsSprite != null,
                $"Missing myBadgeRewardWinsSprite or myBadgeRewardKillsSpritev{mySpaceObjectId}");
        }
        // The icon is hidden unless a valid code is stored, and nothing in this class turns it
        // back on.
        if ((ClashForCashIcon != null) && (!PersistentData.ValidClashCashCode))
        {
            ClashForCashIcon.SetActive(false);
        }
    }

    void Update()
    {
        // Inline sprites in TMP text render through a child sub mesh, so the skull added by
        // ChangeColors is moved to a fixed spot whenever it sits below 0.3.
        var subMesh = myText.GetComponentInChildren<TMP_SubMesh>();
        if (subMesh != null && (subMesh.transform.localPosition.y < 0.3))
        {
            LogHandler.LogWarning("Nametag Setting skull location");
            subMesh.transform.localPosition = new Vector3(0.11f, 0.35f, 0);
        }
        CheckBackground();
        CheckBadges();
    }

    void CheckBadges()
    {
        if (IsHealthTag)
        {
            return;
        }
        // Both badges are hidden first on every frame, so a badge disappears as soon as its level
        // is negative.
        myBadgeRewardKillsGameObject.SetActive(false);
        myBadgeRewardWinsGameObject.SetActive(false);
        if (mySpaceObjectId >= 0)
        {
            var rewardLevelKills = RewardsHandler.GetPlayerRewardLevelKills(mySpaceObjectId);
            var rewardLevelWins = RewardsHandler.GetPlayerRewardLevelWins(mySpaceObjectId);
            if (rewardLevelKills >= 0)
            {
                // The level indexes the badge array directly, so the array needs an entry for
                // every level the rewards lookup returns.
                myBadgeRewardKillsSprite.sprite = RewardKillBadges[rewardLevelKills];
                myBadgeRewardKillsGameObject.SetActive(true);
            }
            if (rewardLevelWins >= 0)
            {
                myBadgeRewardWinsSprite.sprite = RewardWinsBadges[rewardLevelWins];
                myBadgeRewardWinsGameObject.SetActive(true);
            }
        }
    }

    void CheckBackground()
    {
        // Checking activeInHierarchy means the background is only toggled when its current state
        // differs from what the text calls for.
        if (myBackground != null && myText.text == string.Empty && myBackground.activeInHierarchy)
        {
            myBackground.SetActive(false);
            return;
        }
        if (myBackground != null && myText.text != string.Empty && !myBackground.activeInHierarchy)
        {
            myBackground.SetActive(true);
        }
    }

    public void ChangeColors(int placing, float opacity)
    {
        myText.color = GameParameters.cShipNameTagPlacementColor[placing];
        // Colors are structs, so the alpha is replaced by building a new colour from the table's
        // RGB and the given opacity.
        myText.color = new Color(myText.color.r, myText.color.g, myText.color.b, opacity);
        BgSr.color = GameParameters.cShipNameTagLeadersSpriteBGColor;
        BgSr.color = new Color(BgSr.color.r, BgSr.color.g, BgSr.color.b, opacity);
        // Prepends a TMP sprite tag to whatever the text already holds, so each call adds one more
        // skull in front.
        myText.text = "<sprite=\"" + SkullStrings[placing] + "\" index=0>" + myText.text;

        myOutline.SetActive(true);
        // The outline copies the text colour, including the opacity just applied.
        myOutline.GetComponent<SpriteRenderer>().color = myText.color;
    }

    public void DefaultColors(float opacity)
    {
        myText.color = GameParameters.cShipNameTagDefaultColor;
        myText.color = new Color(myText.color.r, myText.color.g, myText.color.b, opacity);
        LogHandler.Assert(BgSr != null, "DefaultColors missing sprite renderer for nametag");
        BgSr.color = GameParameters.cShipNameTagDefaultSpriteBGColor;
        BgSr.color = new Color(BgSr.color.r, BgSr.color.g, BgSr.color.b, opacity);
        // Turns off the outline that ChangeColors shows.
        myOutline.SetActive(false);
    }
}
