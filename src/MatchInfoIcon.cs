/*
 * Shows a match-phase tooltip while the pointer is over the icon. The description is rewritten
 * every frame from the Doom Mode flag, and it is copied into the tooltip on pointer enter.
 */
using Assets.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class MatchInfoIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string titleText, descText;
    public GameObject StatsToolTip;
    public TextMeshProUGUI toolTipTitle, toolTipDescription;
    void Awake()
    {
        
    }

    void Start()
    {
    }

    void Update()
    {
        // Overwrites any inspector value every frame, so only titleText can be set from outside.
        descText = GameController.instance.DoomMode ? "until final zone closure" : "until Doom Mode";
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        StatsToolTip.SetActive(true);
        toolTipTitle.text = titleText;
        // The text is copied once on enter, so a phase change while hovering shows up only on the
        // next hover.
        toolTipDescription.text = descText;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        StatsToolTip.SetActive(false);
    }
}
