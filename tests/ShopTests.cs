using System;
using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using Xunit;

public class ShopTests
{
	[Fact]
	public void TheResourceBarsGoldAndDiamondButtonsOpenTheirShopsUnderTheirOwnHeadersAndTheGoldOfferTradesDiamondsForGold()
	{
		Assert.Contains(Open(bar => bar.GoToDiamondShop(), "DiamondCategory"), o => o.gameObject.activeInHierarchy && o.ShopOfferBalancingData.NameId == "Offer_Diamonds_Small");
		Assert.Equal("Shop - Diamonds", CurrencyHeader());
		List<ShopOfferUIElement> offers = Open(bar => bar.GoToGoldShop(), "GoldCategory");
		Assert.Equal("Shop - Gold", CurrencyHeader());
		int gold = Amount(InventorySubType.Gold);
		int diamonds = Amount(InventorySubType.Diamond);
		offers.Single(o => o.gameObject.activeInHierarchy).OnBuyButtonPressed();
		Game.RunUntil(() => Amount(InventorySubType.Gold) != gold, 300);
		Assert.Equal(diamonds - 10, Amount(InventorySubType.Diamond));
		Assert.True(Amount(InventorySubType.Gold) > gold);
	}

	[Fact]
	public void BuyingAVendorOfferForGoldListsTheCategoryOffersThenSpendsTheGoldAndAddsTheItem()
	{
		List<ShopOfferUIElement> offers = OpenCategory("ConsumableMerchant");
		List<string> listed = DIContainer.BalancingProvider.GetBalancingDataProvider<ShopOfferBalancingData>().GetBalancingDataList()
			.Where(o => o.CategoryId == "ConsumableMerchant").Select(o => o.NameId).ToList();
		Assert.Equal(listed.OrderBy(n => n), offers.Select(o => o.ShopOfferBalancingData.NameId).OrderBy(n => n));
		int gold = Amount(InventorySubType.Gold);
		int potions = Amount(InventorySubType.Potion);
		offers.Find(o => o.ShopOfferBalancingData.NameId == "Offer_Potion").OnBuyButtonPressed();
		Game.RunUntil(() => Amount(InventorySubType.Gold) != gold, 300);
		Assert.Equal(gold - 50, Amount(InventorySubType.Gold));
		Assert.Equal(potions + 1, Amount(InventorySubType.Potion));
	}

	[Fact]
	public void BuyingWithoutEnoughCurrencyOpensTheMissingCurrencyPopupAndSpendsNothing()
	{
		List<ShopOfferUIElement> offers = OpenCategory("EquipmentMerchant");
		int diamonds = Amount(InventorySubType.Diamond);
		offers.Find(o => o.ShopOfferBalancingData.NameId == "Offer_Sword_Archer").OnBuyButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_MissingCurrency", 300);
		Game.RunUntil(() => false, 20);
		Assert.Equal("Popup_MissingCurrency", Game.UiRoot.CurrentState);
		Assert.Equal(diamonds, Amount(InventorySubType.Diamond));
		Root.Instance.Registry.GetMonoBehaviour<MissingCurrencyPopupUIScene>().CloseMissingCurrencyPopup();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Shop", 300);
	}

	[Fact]
	public void RestockingACategoryChargesItsRestockPriceAndRaisesTheNextOne()
	{
		OpenCategory("ConsumableMerchant");
		ShopUIScene shop = Root.Instance.Registry.GetMonoBehaviour<ShopUIScene>();
		ShopCategoryBalancingData category = DIContainer.BalancingProvider.GetBalancingData<ShopCategoryBalancingData>("ConsumableMerchant");
		int restocks = shop.GetNumberOfRestocks("ConsumableMerchant");
		int diamonds = Amount(InventorySubType.Diamond);
		shop.VendorCategoryTopBar.OnRestockButtonPressed();
		Game.RunUntil(() => Amount(InventorySubType.Diamond) != diamonds, 300);
		Assert.Equal(diamonds - (int)(category.RestockPrice.Value + restocks * category.RestockPriceIncrease.Value), Amount(InventorySubType.Diamond));
		Assert.Equal(restocks + 1, shop.GetNumberOfRestocks("ConsumableMerchant"));
	}

	internal static List<ShopOfferUIElement> OpenCategory(string category)
	{
		return Open(bar => Game.PressCampFeature(FeatureType.Shop), null, category);
	}

	private static List<ShopOfferUIElement> Open(Action<ResourcesUIElement> press, string category, string categoryToPick = null)
	{
		Game.ReachCamp();
		ShopUIScene shop = Root.Instance.Registry.GetMonoBehaviour<ShopUIScene>();
		Func<List<ShopOfferUIElement>> offers = () => shop == null ? new List<ShopOfferUIElement>() : shop.GetComponentsInChildren<ShopOfferUIElement>(true)
			.Where(o => o.ShopOfferBalancingData != null && o.ShopOfferBalancingData.CategoryId == (category ?? categoryToPick)).ToList();
		List<ShopOfferUIElement> previous = offers();
		press(Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>());
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Shop" && !Game.UiRoot.IsInTransition(), 900);
		shop = Root.Instance.Registry.GetMonoBehaviour<ShopUIScene>();
		if (categoryToPick != null)
		{
			Game.RunUntil(() => false, 30);
			shop.ShowShopCategoryContent(DIContainer.BalancingProvider.GetBalancingData<ShopCategoryBalancingData>(categoryToPick).DisplaySlot);
		}
		Game.RunUntil(() => offers().Count > 0 && !offers().Intersect(previous).Any(), 600);
		Assert.Equal("Menu_Shop", Game.UiRoot.CurrentState);
		return offers();
	}

	private static string CurrencyHeader()
	{
		return CampTests.Text(SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<ShopUIScene>(), "m_currencyCategoryTopBar"), "m_shopHeaderText");
	}

	private static int Amount(InventorySubType currency)
	{
		return Root.Instance.Inventory.GetStackableInventoryValueBySubType(currency);
	}
}
