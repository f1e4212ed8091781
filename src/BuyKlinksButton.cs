/*
 * Shows the player's Klinks balance on a button and shows a tooltip child on mouse hover. The text
 * is rewritten only when the balance changes; while logged out it shows 0 and zeroes the stored
 * balance.
 */
using TMPro;
using Assets.Scripts;
using UnityEngine;

public class BuyKlinksButton : MonoBehaviour
{
    TMP_Text myTextMesh;
    GameObject toolTip;
    int previousBalance = -100;

    void Awake()
    {
        myTextMesh = GetComponentInChildren<TMP_Text>();
        myTextMesh.faceColor = Color.white;
    }
    void Start()
    {
        // The tooltip is expected to be the button's second child.
        toolTip = transform.GetChild(1).gameObject;
        toolTip.SetActive(false);
        previousBalance = -1;
   }

    // Update is called once per frame
    void Update()
    {
        if (!ControlCenter.IsPlayerLoggedIn)
        {
            myTextMesh.text = "0";
            PersistentData.Klinks = 0;
            previousBalance = -1;
        }
        else if (previousBalance != PersistentData.Klinks)
        {
            previousBalance = PersistentData.Klinks;
            // The format groups digits by the current culture, so 1234567 shows as "1,234,567" in
            // English, and 0 shows as "0".
            myTextMesh.text = string.Format("{0:#,###0}", PersistentData.Klinks);
        }
    }

    void OnMouseEnter()
    {
        EnableToolTip(true);
    }

    void OnMouseExit()
    {
        EnableToolTip(false);
    }

    public void EnableToolTip(bool on)
    {
        toolTip.SetActive(on);
    }
}
