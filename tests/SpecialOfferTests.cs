using System.Reflection;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using Xunit;

public class SpecialOfferTests
{
	[Fact]
	public void EnteringTheCampShowsTheStarterOfferItsShortcutReopensItsStorePurchaseStaysUnpaidAndVipShowsItsPercentages()
	{
		Game.ReachCamp();
		Assert.Contains((System.Collections.Generic.HashSet<string>)SceneData.GetField(ControllerContainer.SpecialOfferController, "m_displayedSpecialOffers"), key => key.Contains("SpecialOffer_Starter"));
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().SpecialOfferShortcuts.GetComponentInChildren<SpecialOfferShortcut>().OnShortcutPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_SpecialOffer" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_SpecialOffer", Game.UiRoot.CurrentState);
		SpecialOfferPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<SpecialOfferPopupUIScene>();
		Assert.Contains("4.99", Text(popup, "m_specialPriceText"));
		int diamonds = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond);
		popup.OnPurchaseButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Notification" && !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
		Assert.Equal("Popup_Notification", Game.UiRoot.CurrentState);
		DIContainer.PopupService.OnAccept(PopupType.Notification);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_SpecialOffer", 300);
		Assert.Equal(diamonds, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond));
		popup.OnCloseButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToVipUI();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Vip" && !Game.UiRoot.IsInTransition(), 600);
		VipUIScene vip = Root.Instance.Registry.GetMonoBehaviour<VipUIScene>();
		Transform perks = vip.GetComponentInChildren<VipPerkDisplayElement>().transform;
		Assert.Equal("5%", perks.Find("XPperCentIncrease/Bonus").GetComponent<TextMeshProUGUI>().text);
		vip.DisplayNextVipPerkDisplay(true);
		vip.InitializeVipDataDisplay();
		Assert.Equal("10%", perks.Find("SCperCentIncrease/Bonus").GetComponent<TextMeshProUGUI>().text);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
	}

	private static string Text(object owner, string field)
	{
		return ((TextMeshProUGUI)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).text;
	}
}
