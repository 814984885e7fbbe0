using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using UnityEngine;
using Xunit;

public class GachaTests
{
	[Fact]
	public void TheBronzeChestsFreeTryCostsNothingThenItsTimerRunsAndTheNextTryCostsGold()
	{
		GachaUIScene gacha = OpenGacha();
		GachaBalancingData bronze = DIContainer.BalancingProvider.GetBalancingData<GachaBalancingData>("Gacha_Bronze");
		Assert.Equal(GachaChestType.Bronze, gacha.CurrentActiveGachaChest);
		Assert.Equal(GachaCostType.Free, Button(gacha, "m_TryOnceButton").GachaCostType);
		int gold = Amount(InventorySubType.Gold);
		int potions = Amount(InventorySubType.Potion);
		gacha.OpenRegularGacha(false);
		Game.RunUntil(() => ShownItems(gacha) == 1 && Amount(InventorySubType.Potion) != potions, 600);
		Assert.Equal(potions + 1, Amount(InventorySubType.Potion));
		Assert.Equal(gold, Amount(InventorySubType.Gold));
		Assert.Equal(1, ShownItems(gacha));
		Assert.Equal(0, Root.Instance.GetGachaTimer(InventorySubType.bronzechest_tryonce_cost1).GetCurrentCurrencyValue());
		Assert.Equal(GachaCostType.Gold, Button(gacha, "m_TryAgainButton").GachaCostType);
		GachaTimerUIElement timer = ((GachaTimerUIElement[])Field(gacha, "m_timerUIElements"))[0];
		Assert.True(((TMPro.TextMeshProUGUI)Field(timer, "m_txtTimer")).gameObject.activeSelf);
		gacha.OpenGachaAgain();
		Game.RunUntil(() => Amount(InventorySubType.Gold) != gold, 600);
		Assert.Equal(gold - bronze.Cost[InventorySubType.Gold], Amount(InventorySubType.Gold));
		Assert.Equal(potions + 2, Amount(InventorySubType.Potion));
		gacha.CloseGacha();
		LeaveGacha();
	}

	[Fact]
	public void OpeningTenAtOnceChargesTheGoldOpenTenCostWhileGoldLastsThenTheDiamondPriceThatTheButtonShows()
	{
		GachaUIScene gacha = OpenGacha();
		GachaBalancingData bronze = DIContainer.BalancingProvider.GetBalancingData<GachaBalancingData>("Gacha_Bronze");
		Assert.Equal(GachaCostType.Gold, Button(gacha, "m_TryTenButton").GachaCostType);
		while (Button(gacha, "m_TryTenButton").GachaCostType == GachaCostType.Gold)
		{
			int gold = Amount(InventorySubType.Gold);
			int potions = Amount(InventorySubType.Potion);
			OpenTenAndClose(gacha);
			Assert.Equal(gold - bronze.OpenTenCost[InventorySubType.Gold], Amount(InventorySubType.Gold));
			Assert.Equal(potions + 10, Amount(InventorySubType.Potion));
		}
		Assert.Equal(GachaCostType.Diamond, Button(gacha, "m_TryTenButton").GachaCostType);
		Assert.Equal(bronze.OpenTenCost[InventorySubType.Diamond].ToString(), ButtonText(gacha, "m_TryTenButton"));
		int goldLeft = Amount(InventorySubType.Gold);
		int diamonds = Amount(InventorySubType.Diamond);
		Assert.True(goldLeft < bronze.OpenTenCost[InventorySubType.Gold]);
		OpenTenAndClose(gacha);
		Assert.Equal(diamonds - bronze.OpenTenCost[InventorySubType.Diamond], Amount(InventorySubType.Diamond));
		Assert.Equal(goldLeft, Amount(InventorySubType.Gold));
		LeaveGacha();
	}

	[Fact]
	public void TooLittleGoldForTheSilverChestsTenShowsItsDiamondPriceAndTooFewDiamondsOpenTheMissingCurrencyPopupAndSpendNothing()
	{
		GachaUIScene gacha = OpenGacha();
		GachaBalancingData silver = DIContainer.BalancingProvider.GetBalancingData<GachaBalancingData>("Gacha_Item");
		gacha.SetCurrentGachaChest(GachaChestType.Silver);
		Game.RunUntil(() => ButtonText(gacha, "m_TryTenButton") == silver.OpenTenCost[InventorySubType.Diamond].ToString(), 120);
		Assert.True(Amount(InventorySubType.Gold) < silver.OpenTenCost[InventorySubType.Gold]);
		Assert.Equal(silver.OpenTenCost[InventorySubType.Diamond].ToString(), ButtonText(gacha, "m_TryTenButton"));
		Assert.Equal(GachaCostType.Diamond, Button(gacha, "m_TryTenButton").GachaCostType);
		int diamonds = Amount(InventorySubType.Diamond);
		int gold = Amount(InventorySubType.Gold);
		Assert.True(diamonds < silver.OpenTenCost[InventorySubType.Diamond]);
		gacha.OpenRegularGacha(true);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_MissingCurrency", 300);
		Assert.Equal("Popup_MissingCurrency", Game.UiRoot.CurrentState);
		Game.RunUntil(() => false, 30);
		Assert.Equal(diamonds, Amount(InventorySubType.Diamond));
		Assert.Equal(gold, Amount(InventorySubType.Gold));
		Assert.Equal(0, ShownItems(gacha));
		Root.Instance.Registry.GetMonoBehaviour<MissingCurrencyPopupUIScene>().CloseMissingCurrencyPopup();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Gacha", 300);
		LeaveGacha();
	}

	private static GachaUIScene OpenGacha()
	{
		Game.ReachCamp();
		if (!Root.Instance.Unlocks.IsFeatureUnlocked(FeatureType.Gacha))
		{
			Root.Instance.Character.GetUnlockedFeatures().Add(FeatureType.Gacha);
		}
		Game.PressCampFeature(FeatureType.Gacha);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Gacha" && !Game.UiRoot.IsInTransition(), 1500);
		Assert.Equal("Menu_Gacha", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<GachaUIScene>();
	}

	private static void LeaveGacha()
	{
		Game.RunUntil(() => !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled && !Game.UiRoot.IsInTransition(), 600);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 1500);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}

	private static void OpenTenAndClose(GachaUIScene gacha)
	{
		gacha.OpenRegularGacha(true);
		Animator after = (Animator)Field(gacha, "m_afterGachaAnimator");
		Game.RunUntil(() => ((Transform[])Field(gacha, "m_gachaItemParents"))[1].GetComponentsInChildren<GachaItemUIElement>().Length == 10 && after.GetCurrentAnimatorStateInfo(0).IsName("Visible"), 900);
		Assert.Equal(10, ((Transform[])Field(gacha, "m_gachaItemParents"))[1].GetComponentsInChildren<GachaItemUIElement>().Length);
		gacha.CloseGacha();
		Game.RunUntil(() => ShownItems(gacha) == 0 && after.GetCurrentAnimatorStateInfo(0).IsName("Hidden"), 300);
	}

	private static int ShownItems(GachaUIScene gacha)
	{
		return ((Transform[])Field(gacha, "m_gachaItemParents")).Sum(p => p.GetComponentsInChildren<GachaItemUIElement>().Length);
	}

	private static GachaFrontUIElement Button(GachaUIScene gacha, string field)
	{
		return (GachaFrontUIElement)Field(gacha, field);
	}

	private static string ButtonText(GachaUIScene gacha, string field)
	{
		return ((TMPro.TextMeshProUGUI)Field(Button(gacha, field), "m_buttonText")).text;
	}

	private static object Field(object target, string name)
	{
		return SceneData.GetField(target, name);
	}

	private static int Amount(InventorySubType currency)
	{
		return Root.Instance.Inventory.GetStackableInventoryValueBySubType(currency);
	}
}
