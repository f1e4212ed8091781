/*
 * Shows or hides its own game object through Open and Close.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
   public void Close()
    {
        gameObject.SetActive(false);
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }
}
