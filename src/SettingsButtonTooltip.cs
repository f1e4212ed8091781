/*
 * Shows a tooltip only while the mouse is over this object: Start hides the first child, then
 * OnMouseEnter and OnMouseExit toggle it through EnableToolTip.
 */
using UnityEngine;
using Assets.Scripts;

public class SettingsButtonTooltip : MonoBehaviour
{
    private GameObject toolTip;

    // Start is called before the first frame update
    void Start()
    {
        LogHandler.Log("SettingsButtonTooltip start");
        // The first child is the tooltip, so EnableToolTip needs Start to have run first to set
        // toolTip.
        toolTip = this.transform.GetChild(0).gameObject;
        toolTip.SetActive(false);
    }

    private void OnMouseEnter()
    {
        LogHandler.Log("SettingsButtonTooltip mouse enter");
        EnableToolTip(true);
    }

    private void OnMouseExit()
    {
        LogHandler.Log("SettingsButtonTooltip mouse exit");
        EnableToolTip(false);
    }

    public void EnableToolTip(bool on)
    {
       toolTip.SetActive(on);
    }
}
