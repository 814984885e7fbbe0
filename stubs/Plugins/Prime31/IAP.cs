// Stand-in for Prime31's IAP (Prime31): the store lists the products the game asks for at the prices of the game's data (SAC_DATA_DIR, set by the start and the tests) and answers unpaid (purchases cancel, nothing owned) unless a test's own call sets a purchase; no network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Prime31
{
	public static class IAP
	{
		private const string CanceledError = "User canceled. (response: 1:User Canceled)";

		private static readonly List<string> s_ownedProducts = new List<string>();
		private static GooglePurchase s_testPurchase;

		public static void SetTestPurchase(GooglePurchase purchase)
		{
			s_testPurchase = purchase;
		}

		public static void init(string androidPublicKey)
		{
		}

		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			List<IAPProduct> products = new List<IAPProduct>();
			List<JsonElement> offers = Data("ShopOfferBalancingData").ToList();
			foreach (JsonElement unit in Data("PurchasableUnitBalancingData"))
			{
				foreach (JsonElement offer in offers)
				{
					if (offer.GetProperty("NameId").GetString() == unit.GetProperty("NameId").GetString())
					{
						AddProduct(products, androidSkus, unit.GetProperty("PlayStoreProductId").GetString(), offer.GetProperty("Price"));
						AddProduct(products, androidSkus, unit.GetProperty("PlayStoreDiscountProductId").GetString(), offer.GetProperty("DiscountPrice"));
					}
				}
			}
			completionHandler(products);
		}

		private static void AddProduct(List<IAPProduct> products, string[] skus, string sku, JsonElement price)
		{
			if (Array.IndexOf(skus, sku) >= 0)
			{
				products.Add(new IAPProduct { productId = sku, title = sku, price = price.GetProperty("Value").GetDouble().ToString(CultureInfo.InvariantCulture), currencyCode = "USD" });
			}
		}

		private static IEnumerable<JsonElement> Data(string name)
		{
			return JsonDocument.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("SAC_DATA_DIR"), "Balancing", name + ".json"))).RootElement.EnumerateArray();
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
