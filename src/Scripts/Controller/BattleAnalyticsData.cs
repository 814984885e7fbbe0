/// <summary>
/// Plain holder of per-battle counters and flags, reset by BattleDataController.
/// </summary>
public class BattleAnalyticsData
{
    public int StageDuration { get; set; }
    public int FriendsRefreshed { get; set; }
    public bool HasUsedAutoRefresh { get; set; }
    public int UsedReviveAmount { get; set; }
    public bool HasUsedAutoBattle { get; set; }
}
