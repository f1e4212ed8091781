using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows SelectionBoxes in pages of three, with currentLeftBox as the index of the first visible
/// box.
/// </summary>
public class SignedInCarousel : MonoBehaviour
{
    public GameObject[] SelectionBoxes;
    public Transform[] BoxPositions;
    private int currentLeftBox;
    public GameObject LeftButton;
    public GameObject RightButton;
    public GameObject LeftButtonGlow;
    public GameObject RightButtonGlow;

    // Start is called before the first frame update
    void Start()
    {
        // Paging starts at the first box, so the left arrow begins disabled and the right arrow
        // keeps its editor state.
        currentLeftBox = 0;
        LeftButton.GetComponent<Button>().interactable = false;
        LeftButtonGlow.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ShiftRight()
    {
        // The last page ends at the last box, so it may overlap the page before it.
        currentLeftBox = Mathf.Min(currentLeftBox + 3, SelectionBoxes.Length - 3);
        PositionBoxes();
        EnableArrows();
    }
    public void ShiftLeft()
    {
        // Stops at the first box, since steps back from an overlapping last page are off the
        // multiples of 3.
        currentLeftBox = Mathf.Max(currentLeftBox - 3, 0);
        PositionBoxes();
        EnableArrows();
    }

    /// <summary>
    /// Hides every box, then places the three from currentLeftBox onward into BoxPositions[0..2].
    /// Needs currentLeftBox + 2 &lt; SelectionBoxes.Length.
    /// </summary>
    void PositionBoxes()
    {
        foreach (GameObject Box in SelectionBoxes)
        {
            Box.SetActive(false);
        }
        SelectionBoxes[currentLeftBox].SetActive(true);
        SelectionBoxes[currentLeftBox+1].SetActive(true);
        SelectionBoxes[currentLeftBox + 2].SetActive(true);
        SelectionBoxes[currentLeftBox].transform.position = BoxPositions[0].position;
        SelectionBoxes[currentLeftBox+1].transform.position = BoxPositions[1].position;
        SelectionBoxes[currentLeftBox + 2].transform.position = BoxPositions[2].position;
    }

    void EnableArrows()
    {
        if (currentLeftBox == 0)
        {
            LeftButton.GetComponent<Button>().interactable = false;
            LeftButtonGlow.SetActive(false);
        }
        else
        {
            LeftButton.GetComponent<Button>().interactable = true;
            LeftButtonGlow.SetActive(true);
        }
        // ShiftRight stops at Length - 3, so this holds on the last page. For example, 8 boxes
        // give pages 0, 3 and 5.
        if (currentLeftBox == (SelectionBoxes.Length-3))
        {
            RightButton.GetComponent<Button>().interactable = false;
            RightButtonGlow.SetActive(false);
        }
        else
        {
            RightButton.GetComponent<Button>().interactable = true;
            RightButtonGlow.SetActive(true);
        }
    }
}
