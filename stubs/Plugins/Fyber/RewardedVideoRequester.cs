// Stand-in for the Fyber SDK's RewardedVideoRequester (FyberPlugin): a request makes a rewarded video available at once; no network.
namespace FyberPlugin
{
	public class RewardedVideoRequester
	{
		private bool m_notifyUserOnCompletion = true;

		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}

		public RewardedVideoRequester NotifyUserOnCompletion(bool notify)
		{
			m_notifyUserOnCompletion = notify;
			return this;
		}

		public void Request()
		{
			FyberCallback.RaiseAdAvailable(new Ad(AdFormat.REWARDED_VIDEO, "rewarded_video"));
		}
	}
}
