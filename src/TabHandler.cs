using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a tab's content and sets the shared title when its Toggle is on.
/// </summary>
public class TabHandler : MonoBehaviour
{
  public string TitleOfTab = "Example";
  public GameObject ContentObject;

  //this one is optional
  public Text TitleObject;

  public TMPro.TMP_Text TitleObjectTMP; 

  private void Start()
  {

    // Needs a Toggle on the same object; Start syncs the initial state because OnToggleState only
    // fires on change.
    bool toggled = GetComponent<Toggle>().isOn;

    // activate / deactivate your content based on the toggle's value
    ContentObject.SetActive(toggled);

    if (toggled)
    {
      if (TitleObject != null)
      {
        LogHandler.Log("Setting tab title to " + TitleOfTab); 
        TitleObject.text = TitleOfTab;
      }
      if(TitleObjectTMP != null)
      {
        LogHandler.Log("Setting tab title TMP to " + TitleOfTab);
        TitleObjectTMP.text = TitleOfTab;
      }
    }


    // GetComponentsInChildren lists this object first, so the first child's RectTransform is next.
    gameObject.GetComponentsInChildren<RectTransform>()[1].sizeDelta = GetComponent<RectTransform>().sizeDelta;
  }

  public void OnToggleState(bool on)
  {
    // activate / deactivate your content based on the toggle's value
    ContentObject.SetActive(on);

    if (on)
    {
      if (TitleObject != null)
      {
        LogHandler.Log("Changing tab title to " + TitleOfTab);
        TitleObject.text = TitleOfTab;
      }

      if (TitleObjectTMP != null)
      {
        LogHandler.Log("Changing tab title TMP to " + TitleOfTab);
        TitleObjectTMP.text = TitleOfTab;
      }
    }
  }
}
