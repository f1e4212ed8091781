/// <summary>
/// Layer numbers the code sets directly on objects.
/// </summary>
public static class LayerMaskHandler
{
    public enum MyLayer
    {
        Ground = 18,
        RadarOnly = 19
    }
}
