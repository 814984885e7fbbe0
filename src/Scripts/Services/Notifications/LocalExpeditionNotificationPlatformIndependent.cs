public class LocalExpeditionNotificationPlatformIndependent : LocalNotificationPlatformIndependent
{
	public override SacLocalNotificationType? NotificationType
	{
		get { return SacLocalNotificationType.Expedition; }
	}
}
