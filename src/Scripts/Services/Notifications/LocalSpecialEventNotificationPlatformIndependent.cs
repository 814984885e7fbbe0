public class LocalSpecialEventNotificationPlatformIndependent : LocalNotificationPlatformIndependent
{
	public override SacLocalNotificationType? NotificationType
	{
		get { return SacLocalNotificationType.SpecialEvent; }
	}
}
