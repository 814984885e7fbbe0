/*
 * Converts Unix-second timestamps to local DateTime and asks DIContainer.TimingService whether one
 * has expired or falls on today.
 */
using System;
using UnityEngine;

public class TimingHelper
{
	#region Public Interface

	public bool IsExpired(long startTimestamp, long duration)
	{
		DateTime date = TimeStampToDateTime(startTimestamp);
		// Counts as expired only when strictly more than duration seconds have passed.
		return DIContainer.TimingService.TimeSince(date).TotalSeconds > duration;
	}

	public bool IsToday(double timestamp)
	{
		DateTime date = TimeStampToDateTime(timestamp);
		return DIContainer.TimingService.IsSameDay(date, DateTime.Now);
	}

	public DateTime TimeStampToDateTime(double timestamp)
	{
		DateTime result = new DateTime(1970, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);
		result = result.AddSeconds(timestamp).ToLocalTime();
		return result;
	}
	#endregion

}
