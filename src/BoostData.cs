/// <summary>
/// Boost tuning values with defaults for recharge delay and rates, usage rate, speed multiplier and
/// bubble display.
/// </summary>
public class BoostData
{
      public float RechargeStartTime { get; set; } = 3;
      public float RechargePerSecond { get; set; } = 10f;
      public float UsagePerSecond { get; set; } = 20f;
      public float MaxSpeedModifier { get; set; } = 2;
      public bool ShowBoostBubble { get; set; } = true;  
}
