using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using Xunit;

public class SpecialOfferTests
{
	[Fact]
	public void EnteringTheCampShowsTheStarterOfferItsShortcutReopensItsStorePurchaseStaysUnpaidAndVipShowsThePlayersLevelTheNextAndEachLevelsPerks()
	{
		Game.ReachCamp();
		Assert.Contains((System.Collections.Generic.HashSet<string>)SceneData.GetField(ControllerContainer.SpecialOfferController, "m_displayedSpecialOffers"), key => key.Contains("SpecialOffer_Starter"));
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().SpecialOfferShortcuts.GetComponentInChildren<SpecialOfferShortcut>().OnShortcutPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_SpecialOffer" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_SpecialOffer", Game.UiRoot.CurrentState);
		SpecialOfferPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<SpecialOfferPopupUIScene>();
		Assert.Contains("4.99", CampTests.Text(popup, "m_specialPriceText"));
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
		Assert.Equal("VIP 0", CampTests.Text(vip, "m_currentVipLevel"));
		Assert.Equal("VIP 1", CampTests.Text(vip, "m_nextVipLevel"));
		VipPerkDisplayElement display = vip.GetComponentInChildren<VipPerkDisplayElement>();
		AnimatedButton next = (AnimatedButton)SceneData.GetField(vip, "m_showNextVipPerkButton");
		for (int level = 1; level <= 10; level++)
		{
			VIPBalancingData data = DIContainer.BalancingProvider.GetBalancingData<VIPBalancingData>(level.ToString());
			Assert.Equal("VIP " + level, CampTests.Text(display, "m_perkLevelHeaderText"));
			Assert.Equal(data.DiamondsPurchased + " diamonds", CampTests.Text(display, "m_neededDiamondsText"));
			Assert.Equal(data.StaminaRefill.ToString(), display.transform.Find("StaminaRefill/Bonus").GetComponent<TextMeshProUGUI>().text);
			Assert.Equal((int)System.Math.Round(data.XPperCentIncrease * 100) + "%", display.transform.Find("XPperCentIncrease/Bonus").GetComponent<TextMeshProUGUI>().text);
			Assert.Equal(level < 10, next.gameObject.activeSelf);
			next.OnPointerClick(null);
		}
		((AnimatedButton)SceneData.GetField(vip, "m_showPreviousVipPerkButton")).OnPointerClick(null);
		Assert.Equal("VIP 9", CampTests.Text(display, "m_perkLevelHeaderText"));
		Assert.Equal("VIP 0", CampTests.Text(vip, "m_currentVipLevel"));
		Screens.Escape("Menu_Camp");
		Assert.NotEqual(0f, CampTests.Drag());
	}
}
