using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Pause action clicks the Button on this object, if there is one.
/// </summary>
public class CloseButton : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (InputHandler.InputMap.Ship.Pause.triggered)
        {
            var button = gameObject.GetComponent<Button>();
            button?.onClick?.Invoke();
        }
    }
}
