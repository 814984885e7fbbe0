// Stand-in for the Fyber SDK's Ad (FyberPlugin): plays at once and reports it watched; no network.
namespace FyberPlugin
{
	public class Ad
	{
		public const string WatchedMessage = "CLOSE_FINISHED";

		private AdCallback m_callback;

		public Ad(AdFormat adFormat, string placementId)
		{
			AdFormat = adFormat;
			PlacementId = placementId;
		}

		public AdFormat AdFormat { get; private set; }

		public string PlacementId { get; private set; }

		public Ad WithCallback(AdCallback callback)
		{
			m_callback = callback;
			return this;
		}

		public void Start()
		{
			AdResult result = new AdResult(AdStatus.OK, WatchedMessage, AdFormat);
			if (m_callback != null)
			{
				m_callback.OnAdStarted(this);
				m_callback.OnAdFinished(result);
			}
			else
			{
				FyberCallback.RaiseAdStarted(this);
				FyberCallback.RaiseAdFinished(result);
			}
		}
	}
}
