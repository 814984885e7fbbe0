using System;

public class TimeSynchronizationServiceImpl : ClientServerTimeServiceImpl
{
	private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public bool IsCurrentTimeSynchronizedWithServer { get; private set; }

	public void UpdateClientServerTimeDifference(long serverTimestamp)
	{
		if (serverTimestamp <= 0)
		{
			return;
		}
		m_clientServerDifferenceInSeconds = serverTimestamp - (DateTime.UtcNow - s_unixEpoch).TotalSeconds;
		IsCurrentTimeSynchronizedWithServer = true;
	}

	public void SetSynchronizedTimeInvalid()
	{
		IsCurrentTimeSynchronizedWithServer = false;
	}
}
