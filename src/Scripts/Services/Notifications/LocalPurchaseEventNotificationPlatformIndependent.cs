public class LocalPurchaseEventNotificationPlatformIndependent : LocalNotificationPlatformIndependent
{
	public override SacLocalNotificationType? NotificationType
	{
		get { return SacLocalNotificationType.PurchaseEvent; }
	}
}
