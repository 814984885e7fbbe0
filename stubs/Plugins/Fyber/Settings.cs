// Stand-in for the Fyber SDK's Settings (FyberPlugin): keeps the notification switches.
namespace FyberPlugin
{
	public class Settings
	{
		private bool m_notifyUserOnCompletion = true;
		private bool m_notifyUserOnReward = true;

		public Settings NotifyUserOnCompletion(bool notify)
		{
			m_notifyUserOnCompletion = notify;
			return this;
		}

		public Settings NotifyUserOnReward(bool notify)
		{
			m_notifyUserOnReward = notify;
			return this;
		}
	}
}
