/// <summary>
/// Groups a match's per-player logs with its clash-cash-game flag.
/// </summary>
public class MatchLog
{
	public bool IsClashCashGame { get; set; }
	/// <summary>
	/// Starts empty rather than null, until the setter replaces it.
	/// </summary>
	public System.Collections.Generic.List<PlayerMatchLog> Players { get; set; } = new System.Collections.Generic.List<PlayerMatchLog>();
}
