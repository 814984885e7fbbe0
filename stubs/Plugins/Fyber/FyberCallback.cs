// Stand-in for the Fyber SDK's FyberCallback (FyberPlugin): the global ad events, raised at once by requests and ads.
using System;

namespace FyberPlugin
{
	public static class FyberCallback
	{
		public static event Action<string> NativeError;

		public static event Action<Ad> AdStarted;

		public static event Action<AdResult> AdFinished;

		public static event Action<Ad> AdAvailable;

		public static event Action<AdFormat> AdNotAvailable;

		public static event Action<RequestError> RequestFail;

		public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;

		public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;

		internal static void RaiseAdAvailable(Ad ad)
		{
			if (AdAvailable != null)
			{
				AdAvailable(ad);
			}
		}

		internal static void RaiseAdStarted(Ad ad)
		{
			if (AdStarted != null)
			{
				AdStarted(ad);
			}
		}

		internal static void RaiseAdFinished(AdResult result)
		{
			if (AdFinished != null)
			{
				AdFinished(result);
			}
		}
	}
}
