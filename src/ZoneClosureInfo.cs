using UnityEngine;

/// <summary>
/// One stage of the closing play zone: where it is centred, its size and how long it stays open.
/// </summary>
public class ZoneClosureInfo
{
    public Vector3 currentZoneCenterPoint;
    public Vector3 currentZoneScale;
    public float OpenTime;
}
