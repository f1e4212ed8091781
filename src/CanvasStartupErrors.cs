using TMPro;
using UnityEngine;

/// <summary>
/// Keeps this object shown only while GameController.GameParametersSetup is false, checked every
/// frame.
/// </summary>
public class CanvasStartupErrors : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if (transform != null)
        {
            if (transform.gameObject != null)
            {
                transform.gameObject.SetActive(!GameController.GameParametersSetup);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (transform != null)
        {
            if (transform.gameObject != null)
            {
                transform.gameObject.SetActive(!GameController.GameParametersSetup);
            }
        }
    }
}
