/// <summary>
/// Holds one BattleAnalyticsData, which the constructor and ResetBattleAnalyticsData replace with a
/// zeroed instance.
/// </summary>
public class BattleDataController {

    public BattleAnalyticsData AnalyticsData { get; private set; }

    public BattleDataController() {
        ResetBattleAnalyticsData();
    }

    /// <summary>
    /// A new object is assigned, so holders of the old one keep its values.
    /// </summary>
    public void ResetBattleAnalyticsData() {
        AnalyticsData = new BattleAnalyticsData {
            FriendsRefreshed = 0,
            HasUsedAutoRefresh = false,
            StageDuration = 0,
            UsedReviveAmount = 0,
            HasUsedAutoBattle = false
        };
    }
}
