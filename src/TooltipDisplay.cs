/*
 * Shows the Tooltip object while the pointer is over this element and hides it on exit or click.
 * When TrackObject is set, it also moves the tooltip each frame to SourceObject's position plus an
 * offset.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;


public class TooltipDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
  public GameObject Tooltip; // tooltip object
  public GameObject SourceObject;
  public bool TrackObject;
  public Vector3 TrackObjectOffset;

  private void Awake()
  {
    // Starts hidden so it only appears after a pointer enter.
    Tooltip.SetActive(false);

  }


  private void Start()
  {
  }

  private void Update()
  {
    if (TrackObject)
    {
      if(SourceObject != null)
      {
        PositionTooltip();
      }
    }
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    LogHandler.Log($"tooltip OnPointerEnter {Tooltip} ");
    Tooltip.SetActive(true);
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    LogHandler.Log($"tooltip OnPointerExit {Tooltip} ");
    Tooltip.SetActive(false);
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    LogHandler.Log($"tooltip OnPointerClick {Tooltip} ");
    // A click hides it even while the pointer stays over the element.
    Tooltip.SetActive(false);
  }

  private void PositionTooltip()
  {
    // The offset is in world space: a source at (2,1,0) with offset (0,0.5,0) puts the tooltip at
    // (2,1.5,0).
    Vector3 objectPos = SourceObject.transform.position + TrackObjectOffset;
    Tooltip.transform.position = objectPos;


  }

}
