using System;
using System.Collections.Generic;

public interface IIapService
{
	void Init(string androidPublicKey);

	void RequestProductData(string[] unitIdents, Action<List<PurchasableUnit>> requestCallback);

	void PurchaseConsumableProduct(string productId, Action<bool> requestCallback);

	void PurchaseNonconsumableProduct(string productId, Action<bool> requestCallback);

	void RestoreCompletedTransactions(Action<string> requestCallback);
}
