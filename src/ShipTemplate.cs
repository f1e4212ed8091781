/// <summary>
/// Serializable so Unity can store it as plain fields. Only type and skin default to empty; the
/// other keys stay null until set, and ToString prints null keys as blank.
/// </summary>
[System.Serializable]
public class ShipTemplate
{
    public string ShipTypeKey = string.Empty;
    public string ShipSkinKey = string.Empty;
    public string ShipThrusterKey;
    public string ShipIonTrailKey;
    public string ShipExplosionKey;
    public string ShipBulletKey;
    public string ShipBoosterKey;

    public override string ToString()
    {
        return "ShipBulletKey: " + ShipBulletKey + " ShipExplosionKey: " + ShipExplosionKey + " ShipIonTrailKey: " + ShipIonTrailKey + "  ShipTypeKey: " + ShipTypeKey +
            " ShipSkinKey: " + ShipSkinKey + "  ShipThrusterKey: " + ShipThrusterKey + " ShipBoosterKey: " + ShipBoosterKey;
    }

    public ShipTemplate() { }

    /// <summary>
    /// source must not be null. A field added to this class must also be copied here, or copies will
    /// lose it.
    /// </summary>
    public ShipTemplate(ShipTemplate source)
    {
        this.ShipTypeKey = source.ShipTypeKey;
        this.ShipSkinKey = source.ShipSkinKey;
        this.ShipThrusterKey = source.ShipThrusterKey;
        this.ShipIonTrailKey = source.ShipIonTrailKey;
        this.ShipExplosionKey = source.ShipExplosionKey;
        this.ShipBoosterKey = source.ShipBoosterKey;
        this.ShipBulletKey = source.ShipBulletKey;
    }
}
