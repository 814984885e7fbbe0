// Stand-in for Prime31's GoogleIABManager (Prime31): billing events, raised by IAP when a test's purchase pays.
using System;

namespace Prime31
{
	public static class GoogleIABManager
	{
		public static event Action<GooglePurchase> purchaseSucceededEvent;

		internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null)
			{
				purchaseSucceededEvent(purchase);
			}
		}
	}
}
