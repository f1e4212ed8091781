using UnityEngine;

/// <summary>
/// Shows or hides a tooltip for a power button.
/// </summary>
public class PowerButton : MonoBehaviour
{
    public GameObject toolTip;
    // Start is called before the first frame update
    void Start()
    {
        toolTip.SetActive(false);
    }

    public void EnableToolTip(bool on)
	{
        // Moving the tooltip to the last sibling makes it draw above the other UI under the same
        // parent.
        toolTip.transform.SetAsLastSibling();
        toolTip.SetActive(on);
    }

}
