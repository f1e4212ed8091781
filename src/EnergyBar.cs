/*
 * Shows the followed ship's energy as "current | max" text, colouring max when it exceeds the base
 * limit, and shows an add-round image for a set time after DisplayAddRound.
 */
using Assets.Scripts;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class EnergyBar : MonoBehaviour
{

    // Singleton
    public static EnergyBar instance;

    public TMP_Text AmmoText;

    public Image AddRoundImage;

    private float TimeForAddRoundDisplayToHide;

    // Start is called before the first frame update
    void Awake()
    {
        LogHandler.Log("EnergyBar awake");
        // The last EnergyBar to wake becomes the shared instance.
        instance = this;

        TimeForAddRoundDisplayToHide = 0.0f;
        AddRoundImage.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        var shipId = GameController.instance.CameraFollowID;
        // A negative CameraFollowID means no ship is followed, so the text keeps its last value.
        if (shipId >= 0)
        {
            var ship = (Ship)GameController.instance.AllSpaceGameObjects[shipId];
            if (ship != null)
            {
                if (AmmoText != null)
                {
                    string maxEnergyText = $"{ship.MaxEnergy}";
                    if (ship.MaxEnergy > GameParameters.MaxEnergy)
                    {
                        maxEnergyText = "<color=#" + GameParameters.cShipEnergyEarnedFontColor + ">" + maxEnergyText + "</color>";
                    }

                    // Negative energy is shown as 0.
                    AmmoText.text = $"{Mathf.Max(0, ship.GetEnergy())} | {maxEnergyText}";
                }
            }

        }
        if (AddRoundImage.enabled && Time.fixedTime >= TimeForAddRoundDisplayToHide)
        {
            AddRoundImage.enabled = false;
        }
    }

    public void DisplayAddRound()
    {
        // Uses Time.fixedTime like Update's check; calling again pushes the hide time later.
        TimeForAddRoundDisplayToHide = Time.fixedTime + GameParameters.cShipEnergyEarnedAddRoundDisplayTime;
        AddRoundImage.enabled = true;
    }
}
