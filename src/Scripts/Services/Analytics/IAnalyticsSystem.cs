using System.Collections.Generic;

public interface IAnalyticsSystem
{
	void Init(string apiKey);

	void StartSession();

	void LogEvent(string eventName, bool timed = false);

	void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool timed = false);

	void EndTimedEvent(string eventName, Dictionary<string, string> parameters = null);
}
