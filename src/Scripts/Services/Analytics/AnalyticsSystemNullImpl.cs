using System.Collections.Generic;

public class AnalyticsSystemNullImpl : IAnalyticsSystem
{
	public void Init(string apiKey)
	{
		DebugLog.Log(GetType(), "Init");
	}

	public void StartSession()
	{
		DebugLog.Log(GetType(), "StartSession");
	}

	public void LogEvent(string eventName, bool timed = false)
	{
		DebugLog.Log(GetType(), "LogEvent: " + eventName);
	}

	public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool timed = false)
	{
		DebugLog.Log(GetType(), "LogEventWithParameters: " + eventName);
	}

	public void EndTimedEvent(string eventName, Dictionary<string, string> parameters = null)
	{
		DebugLog.Log(GetType(), "EndTimedEvent: " + eventName);
	}
}
