// Stand-in for Prime31's IAP (Prime31): the store answers unpaid (purchases cancel, nothing owned) unless a test's own call sets a purchase; no network.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class IAP
	{
		private const string CanceledError = "User canceled. (response: 1:User Canceled)";

		private static readonly List<IAPProduct> s_testProducts = new List<IAPProduct>();
		private static readonly List<string> s_ownedProducts = new List<string>();
		private static GooglePurchase s_testPurchase;

		public static void SetTestProducts(params IAPProduct[] products)
		{
			s_testProducts.Clear();
			s_testProducts.AddRange(products);
		}

		public static void SetTestPurchase(GooglePurchase purchase)
		{
			s_testPurchase = purchase;
		}

		public static void init(string androidPublicKey)
		{
		}

		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			completionHandler(s_testProducts.FindAll(product => Array.IndexOf(androidSkus, product.productId) >= 0));
		}

		public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
		{
			Purchase(productId, false, completionHandler);
		}

		public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
		{
			Purchase(productId, true, completionHandler);
		}

		public static void restoreCompletedTransactions(Action<string> completionHandler)
		{
			foreach (string productId in s_ownedProducts)
			{
				completionHandler(productId);
			}
		}

		private static void Purchase(string productId, bool keepOwned, Action<bool, string> completionHandler)
		{
			GooglePurchase purchase = s_testPurchase;
			if (purchase == null || purchase.productId != productId)
			{
				completionHandler(false, CanceledError);
				return;
			}
			s_testPurchase = null;
			if (keepOwned && !s_ownedProducts.Contains(productId))
			{
				s_ownedProducts.Add(productId);
			}
			GoogleIABManager.RaisePurchaseSucceeded(purchase);
			completionHandler(true, null);
		}
	}
}
