using System;
using System.Collections.Generic;

public class LocalNotificationService
{
	private readonly List<LocalNotificationPlatformIndependent> m_scheduledNotifications = new List<LocalNotificationPlatformIndependent>();
	private readonly List<LocalNotificationPlatformIndependent> m_presentedNotifications = new List<LocalNotificationPlatformIndependent>();

	public bool IsInitialized { get; private set; }

	public void Init()
	{
		IsInitialized = true;
	}

	public void ScheduleLocalNotification(LocalNotificationPlatformIndependent notification)
	{
		if (notification != null)
		{
			m_scheduledNotifications.Add(notification);
		}
	}

	public void PresentLocalNotificationNow(LocalNotificationPlatformIndependent notification)
	{
		if (notification != null)
		{
			m_presentedNotifications.Add(notification);
		}
	}

	public void CancelAllNotificationsOfType(SacLocalNotificationType notificationType)
	{
		m_scheduledNotifications.RemoveAll(notification => notification.NotificationType == notificationType);
	}

	public void CancelAllLocalNotifications()
	{
		m_scheduledNotifications.Clear();
	}

	public void ClearLocalNotifications()
	{
		m_presentedNotifications.Clear();
	}

	public void OnApplicationFocusChange(bool inFocus)
	{
		if (!inFocus)
		{
			return;
		}
		DateTime now = DateTime.Now;
		List<LocalNotificationPlatformIndependent> dueNotifications = m_scheduledNotifications.FindAll(notification => notification.FireDate <= now);
		m_scheduledNotifications.RemoveAll(notification => notification.FireDate <= now);
		m_presentedNotifications.AddRange(dueNotifications);
	}
}
