/*
 * Caches this GameObject's Selectable component in a public field during Start.
 */
using UnityEngine;
using UnityEngine.UI;



public class DefaultInputField : MonoBehaviour
{
    [HideInInspector]
    public Selectable thisSelectable;
  
    public void Start()
    {
        thisSelectable = this.GetComponent<Selectable>();

    }

   
}
