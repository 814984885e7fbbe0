using System;
using System.Collections.Generic;
using System.IO;
using Prime31;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using Xunit;

public class PurchaseTests
{
	private const string ProductId = "test_gems_small";

	[Fact]
	public void CanceledStorePurchaseGrantsNothingAndShowsTheTryAgainPopup()
	{
		Game.ReachCamp();
		bool granted = false;
		ControllerContainer.InAppPurchaseController.HandleInAppPurchase(LoadUnit(), data => granted = true);
		AssertPopupAfterSpinner();
		Assert.False(granted);
	}

	[Fact]
	public void PaidStoreReceiptIsRefusedByTheServerAsUnpaid()
	{
		Game.ReachCamp();
		Game.RunUntil(() => false, 300);
		int diamonds = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond);
		IAP.SetTestPurchase(new GooglePurchase { productId = ProductId, orderId = "GPA.1", originalJson = "{}", signature = "sig", purchaseState = GooglePurchase.GooglePurchaseState.Purchased });
		bool granted = false;
		StringWriter serverLog = new StringWriter();
		TextWriter console = Console.Error;
		Console.SetError(serverLog);
		try
		{
			ControllerContainer.InAppPurchaseController.HandleInAppPurchase(LoadUnit(), data => granted = true);
			AssertPopupAfterSpinner();
		}
		finally
		{
			Console.SetError(console);
		}
		Assert.Contains("shop/iap: GeneralServerError", serverLog.ToString());
		Assert.False(granted);
		Assert.Equal(diamonds, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond));
	}

	private static PurchasableUnit LoadUnit()
	{
		IAP.SetTestProducts(new IAPProduct { productId = ProductId, price = "0.99", currencyCode = "EUR", title = "Gems" });
		ControllerContainer.InAppPurchaseController.LoadProductInfo(new List<string> { ProductId });
		PurchasableUnit unit = ControllerContainer.InAppPurchaseController.GetPurchasableUnit(ProductId);
		Assert.Equal("0.99", unit.Price);
		return unit;
	}

	private static void AssertPopupAfterSpinner()
	{
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Notification" && !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
		string state = Game.UiRoot.CurrentState;
		bool spinning = Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner");
		DIContainer.PopupService.OnAccept(PopupType.Notification);
		Game.RunUntil(() => Game.UiRoot.CurrentState != "Popup_Notification", 300);
		Assert.Equal("Popup_Notification", state);
		Assert.False(spinning);
	}
}
