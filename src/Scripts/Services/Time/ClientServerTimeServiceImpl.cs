using System;

public class ClientServerTimeServiceImpl
{
	private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	protected double m_clientServerDifferenceInSeconds;

	public long GetCurrentTimestamp()
	{
		return (long)Math.Floor(GetCurrentTimestampWithMs());
	}

	public double GetCurrentTimestampWithMs()
	{
		return (DateTime.UtcNow - s_unixEpoch).TotalSeconds + m_clientServerDifferenceInSeconds;
	}

	public DateTime GetPresentTime()
	{
		return DateTime.Now.AddSeconds(m_clientServerDifferenceInSeconds);
	}

	public DateTime GetDateTimeFromTimestamp(long timestamp)
	{
		return s_unixEpoch.AddSeconds(timestamp).ToLocalTime();
	}

	public long GetTimestamp(DateTime dateTime)
	{
		return (long)(dateTime.ToUniversalTime() - s_unixEpoch).TotalSeconds;
	}

	public bool IsSameDay(DateTime first, DateTime second)
	{
		return first.Date == second.Date;
	}

	public TimeSpan TimeSince(DateTime dateTime)
	{
		return GetPresentTime() - dateTime;
	}
}
