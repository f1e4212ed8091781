using UnityEngine;

namespace AssemblyCSharp.Assets.Scripts
{
    /// <summary>
    /// Turn speed curve: a cubic Bezier from (0,0) to (1,1) through the two control points, read as
    /// turn progress (y) against the share of ShipRotationTimeToMax held (x).
    /// </summary>
    public class ShipRotation
    {
        public float ShipMaxRotateDelta;
        public float ShipMinRotateDelta;
        public float ShipRotationTimeToMax;
        public Vector2 BezierPoint1;
        public Vector2 BezierPoint2;

        public float GetProgression(float timePercent)
        {
            float x = Mathf.Clamp01(timePercent);
            float low = 0, high = 1, t = x;
            for (int i = 0; i < 20; i++)
            {
                t = (low + high) / 2;
                if (Bezier(t, BezierPoint1.x, BezierPoint2.x) < x)
                {
                    low = t;
                }
                else
                {
                    high = t;
                }
            }
            return Bezier(t, BezierPoint1.y, BezierPoint2.y);
        }

        static float Bezier(float t, float p1, float p2)
        {
            float u = 1 - t;
            return 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t;
        }
    }
}
