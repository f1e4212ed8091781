/// <summary>
/// Cloak tuning values with defaults: recharge 5, self opacity 0.15, opacity 0.05, nametag opacity
/// 0.
/// </summary>
public class CloakData
{
    public float RechargeTime
    {
        get;
        set;

    } = 5f;

    public float SelfOpacity
    {
        get;
        set;

    } = .15f;

    public float Opacity
    {
        get;
        set;

    } = 0.05f;

    public float NametagOpacity
    {
        get;
        set;
    }
}
