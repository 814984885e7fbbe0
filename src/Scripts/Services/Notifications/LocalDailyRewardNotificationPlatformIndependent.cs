public class LocalDailyRewardNotificationPlatformIndependent : LocalNotificationPlatformIndependent
{
	public override SacLocalNotificationType? NotificationType
	{
		get { return SacLocalNotificationType.DailyReward; }
	}
}
