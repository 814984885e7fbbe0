// Stand-in for the Adjust SDK's AdjustEvent (com.adjust.sdk): keeps the event token.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		private readonly string m_eventToken;

		public AdjustEvent(string eventToken)
		{
			m_eventToken = eventToken;
		}
	}
}
