/*
 * Applies a color, a gradient or a clear to every TrailRenderer in TrailObjects, so an ion trail
 * made of several renderers changes as one.
 */
using UnityEngine;

public class IonTrail : MonoBehaviour
{
    public TrailRenderer[] TrailObjects;

    public void SetColorOfTrail(Color color)
    {
        foreach (TrailRenderer TR in TrailObjects)
        {
            TR.startColor = color;
        }
    }
    public void SetGradientOfTrail(Gradient gradient)
    {
        foreach (TrailRenderer TR in TrailObjects)
        {
            TR.colorGradient = gradient;
        }
    }
    public void Clear()
    {
        foreach (TrailRenderer TR in TrailObjects)
        {
            TR.Clear();
        }
    }
}
