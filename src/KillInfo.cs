/// <summary>
/// One line of GameController.KillHistory: who died, who killed them, and the message shown.
/// </summary>
public class KillInfo
{
    public int KillerId = -1;
    public ShipTemplate KillerDisplayInfo;
    public string KillerDeathMessage;
    public int VictimId;
    public ShipTemplate VictimDisplayInfo;
    public int VictimKills;
}
