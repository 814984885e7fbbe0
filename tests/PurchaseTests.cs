using System;
using System.IO;
using System.Linq;
using Prime31;
using SAC.Shared.Enums;
using Xunit;

public class PurchaseTests
{
	[Fact]
	public void TheDiamondOfferReachesTheStoreAtItsDataPriceAndTheCanceledPurchaseGrantsNothing()
	{
		ShopOfferUIElement offer = OpenDiamondOffer();
		Assert.Equal("0.99", ControllerContainer.InAppPurchaseController.GetPurchasableUnit("diamonds_small").Price);
		int diamonds = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond);
		offer.OnBuyButtonPressed();
		AssertPopupAfterSpinner();
		Assert.Equal(diamonds, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond));
	}

	[Fact]
	public void PaidStoreReceiptIsRefusedByTheServerAsUnpaid()
	{
		ShopOfferUIElement offer = OpenDiamondOffer();
		int diamonds = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond);
		IAP.SetTestPurchase(new GooglePurchase { productId = "diamonds_small", orderId = "GPA.1", originalJson = "{}", signature = "sig", purchaseState = GooglePurchase.GooglePurchaseState.Purchased });
		StringWriter serverLog = new StringWriter();
		TextWriter console = Console.Error;
		Console.SetError(serverLog);
		try
		{
			offer.OnBuyButtonPressed();
			AssertPopupAfterSpinner();
		}
		finally
		{
			Console.SetError(console);
		}
		Assert.Contains("shop/iap: GeneralServerError", serverLog.ToString());
		Assert.Equal(diamonds, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond));
	}

	private static ShopOfferUIElement OpenDiamondOffer()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToDiamondShop();
		Func<ShopOfferUIElement> offer = () => Root.Instance.Registry.GetMonoBehaviour<ShopUIScene>()?.GetComponentsInChildren<ShopOfferUIElement>()
			.FirstOrDefault(o => o.ShopOfferBalancingData != null && o.ShopOfferBalancingData.NameId == "Offer_Diamonds_Small");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Shop" && !Game.UiRoot.IsInTransition() && offer() != null, 900);
		return offer();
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
