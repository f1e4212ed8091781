/// <summary>
/// Layer numbers the code sets directly on objects.
/// </summary>
public static class LayerMaskHandler
{
    public enum MyLayer
    {
        RadarOnly = 18,
        Ground = 19
    }
}
