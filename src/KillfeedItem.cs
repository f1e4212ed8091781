/*
 * Formats one kill feed line into its own text field. The wording is chosen by flag priority:
 * zone, then collision, then off-map, then a killer name if source is not blank.
 */
using Assets.Scripts;
using TMPro;
using UnityEngine;

public class KillfeedItem : MonoBehaviour
{
    public TMP_Text myText;

    public string VictimColor = "#86ecfe";
    public string SourceColor = "red";
    public float SecondsToLive = 5;

    public void Setup(string player, string source, bool toZone = false, bool toCollision = false, bool toOffMap = false)
    {
        if (toZone)
        {
            myText.text = "<color=" + VictimColor + ">" + player + "</color> succumbed to the <color=red>Zone</color>";
        }
        else if (toCollision)
        {
            if (source.Trim() != string.Empty)
            {
                myText.text = "<color=" + VictimColor + ">" + player + "</color> crashed into <color=" + SourceColor + ">" + source + "</color> and died";
            }
            else
            {
                myText.text = "<color=" + VictimColor + ">" + player + "</color> died to a collision";
            }
        }
        else if (toOffMap)
        {
            myText.text = "<color=" + VictimColor + ">" + player + "</color> wandered too far.";
        }
        else if (source.Trim() != string.Empty)
        {
            myText.text = "<color=" + SourceColor + ">" + source + "</color> killed <color=" + VictimColor + ">" + player + "</color>";
        }
        else
        {
            myText.text = "<color=" + VictimColor + ">" + player + "</color> broke the universe";
        }

        LogHandler.Log("KillfeedItem " + myText.text);
    }
}
