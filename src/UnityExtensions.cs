using UnityEngine;

public static class UnityExtensions
{
    /// <summary>
    /// Finds a descendant by name at any depth, inactive ones included; null when none matches.
    /// </summary>
    public static GameObject FindObject(this GameObject parent, string name)
    {
        foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Shows the named layer if the camera hides it, hides it if the camera shows it.
    /// </summary>
    public static void LayerCullingToggle(this Camera camera, string layerName)
    {
        camera.cullingMask ^= 1 << LayerMask.NameToLayer(layerName);
    }
}
