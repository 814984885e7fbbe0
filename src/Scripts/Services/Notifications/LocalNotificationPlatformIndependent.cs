using System;

public class LocalNotificationPlatformIndependent
{
	public string AlertBody { get; set; }

	public string AlertAction { get; set; }

	public string AlertSubheader { get; set; }

	public int ApplicationIconBadgeNumber { get; set; }

	public DateTime FireDate { get; set; }

	public virtual SacLocalNotificationType? NotificationType
	{
		get { return null; }
	}
}
