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
    /// tmp must not be null. A field added to this class must also be copied here, or copies will
    /// lose it.
    /// </summary>
    public ShipTemplate(ShipTemplate tmp)
    {
        this.ShipTypeKey = tmp.ShipTypeKey;
        this.ShipSkinKey = tmp.ShipSkinKey;
        this.ShipThrusterKey = tmp.ShipThrusterKey;
        this.ShipIonTrailKey = tmp.ShipIonTrailKey;
        this.ShipExplosionKey = tmp.ShipExplosionKey;
        this.ShipBoosterKey = tmp.ShipBoosterKey;
        this.ShipBulletKey = tmp.ShipBulletKey;
    }
}
