/*
 * Controls the Steam store panel. The static opener goes through NavbarHandler's page object, and
 * the close method hides this component's own object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts;

public class SteamBuyKlinks : MonoBehaviour
{
    public static SteamBuyKlinks instance;
    public GameObject ControlsBundlePrefab;

    public GameObject[] StoreSlots;
    void Awake()
    {
        LogHandler.Log("SteamBuyKlinks Awake");

        // Last Awake wins; nothing here clears the reference.
        instance = this;
    }

    public static void ActivateSteamBuyKlinksPanel()
    {
        LogHandler.Log("ActivateSteamBuyKlinksPanel");
        NavbarHandler.instance.SteamStorePage.SetActive(true);
    }

    public void CloseSteamBuyKlinks()
    {
        LogHandler.Log("CloseSteamBuyKlinks");
        gameObject.SetActive(false);
    }
}
