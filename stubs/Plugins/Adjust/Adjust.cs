// Stand-in for the Adjust SDK's Adjust (com.adjust.sdk): attribution does nothing; no network.
namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
		}
	}
}
