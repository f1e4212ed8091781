using UnityEngine;

/// <summary>
/// Holds a bundle name set in the Inspector and a button handler; its Unity callbacks and handler
/// contain no statements.
/// </summary>
public class SteamBuyKlinkButton : MonoBehaviour
{
    public string KlinkBundleName;

    void Awake()
    {
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void SteamKlinkBuyButtonPressed()
    {
    }

    void StartPurchase()
    {
    }
}
