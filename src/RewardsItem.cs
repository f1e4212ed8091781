using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel for one reward entry; Reset restores the segment bar to SegmentSize and blanks the
/// lifetime text, so SegmentSize must be set in the inspector.
/// </summary>
public class RewardsItem : MonoBehaviour
{

    public TMP_Text TriggerAmount;
    public Image MyBadge;
    public Image mySegment;
    public TMP_Text myLifetimeDisplay;
    public GameObject ContainerUnlocked;
    public Image IconUnlocked;
    public GameObject ContainerLocked;
    public Image IconLocked;
    public Vector2 SegmentSize;
    string MyName;

    void Awake()
    {
        MyName = gameObject.name;
        Assets.Scripts.LogHandler.LogWarning(
          "RewardsItem.cs Awake() MyPosition: " + MyName +
          " segmentDefaultx: " + SegmentSize + " ");

        Reset();        // set the initial values to something that's not a duplicate of another panel]
    }

    private void Start() {
        Assets.Scripts.LogHandler.LogWarning(
           "RewardsItem.cs Start() MyPosition: " + MyName + " ");
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Reset() {
        bool wasActive = gameObject.activeSelf;
        Assets.Scripts.LogHandler.LogWarning(
           "RewardsItem.cs Reset MyPosition: " + MyName +
           " segmentDefaultx: " + SegmentSize + " wasActive: " + wasActive + " ");

        // The object is forced active while its fields are reset, then put back to the state it
        // had before, so a hidden panel stays hidden.
        this.gameObject.SetActive(true);        // starts out inactive --  have to make it active first.

        mySegment.rectTransform.sizeDelta = SegmentSize;
        myLifetimeDisplay.text = string.Empty;

        this.gameObject.SetActive(wasActive);
    }


}
