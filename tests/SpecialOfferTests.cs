using SAC.Shared.BalancingData;
using UnityEngine;
using Xunit;

public class SpecialOfferTests
{
	[Fact]
	public void VipScreenShowsThePerksOfEachLevelFromTheVipBalancing()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToVipUI();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Vip" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Vip", Game.UiRoot.CurrentState);
		VipUIScene vip = Root.Instance.Registry.GetMonoBehaviour<VipUIScene>();
		VipPerkDisplayElement display = vip.GetComponentInChildren<VipPerkDisplayElement>();
		int level = ControllerContainer.Account.CurrentVipLevel < 1 ? 1 : ControllerContainer.Account.CurrentVipLevel;
		AssertPerks(display, DIContainer.BalancingProvider.GetBalancingData<VIPBalancingData>(level.ToString()));
		vip.DisplayNextVipPerkDisplay(true);
		vip.InitializeVipDataDisplay();
		AssertPerks(display, DIContainer.BalancingProvider.GetBalancingData<VIPBalancingData>((level + 1).ToString()));
	}

	[Fact]
	public void TheValidStarterOfferIsListedOpensFromTheCampShortcutAndItsPurchaseStaysUnpaid()
	{
		Game.ReachCamp();
		SpecialOfferBalancingData starter = DIContainer.BalancingProvider.GetBalancingData<SpecialOfferBalancingData>("SpecialOffer_Starter");
		ControllerContainer.SpecialOfferController.UpdateSpecialOfferDataList();
		Assert.Contains(ControllerContainer.SpecialOfferController.SpecialOfferBundleDataList, o => o.m_SpecialOfferBalancingData.NameId == starter.NameId);
		SpecialOfferShortcuts shortcuts = Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().SpecialOfferShortcuts;
		shortcuts.UpdateSpecialOfferShortcuts(ControllerContainer.SpecialOfferController.SpecialOfferBundleDataList);
		SpecialOfferShortcut shortcut = shortcuts.GetComponentsInChildren<SpecialOfferShortcut>()[0];
		shortcut.OnShortcutPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_SpecialOffer" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_SpecialOffer", Game.UiRoot.CurrentState);
		SpecialOfferPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<SpecialOfferPopupUIScene>();
		Assert.Equal(DIContainer.LocaService.Tr(starter.LocaHeaderIdent), HeaderText(popup));
		for (int slot = 1; slot <= 3; slot++)
		{
			Assert.Equal(starter.ContentSlots.ContainsKey(slot), popup.transform.Find("ItemSlot" + slot).gameObject.activeSelf);
		}
		int diamonds = Root.Instance.Inventory.GetStackableInventoryValueBySubType(SAC.Shared.Enums.InventorySubType.Diamond);
		popup.OnPurchaseButtonPressed();
		Game.RunUntil(() => false, 300);
		Assert.Equal(diamonds, Root.Instance.Inventory.GetStackableInventoryValueBySubType(SAC.Shared.Enums.InventorySubType.Diamond));
		Assert.NotEqual("Popup_Notification", Game.UiRoot.CurrentState);
	}

	private static string HeaderText(SpecialOfferPopupUIScene popup)
	{
		return ((TMPro.TextMeshProUGUI)typeof(SpecialOfferPopupUIScene).GetField("m_offerHeaderNameText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(popup)).text;
	}

	private static void AssertPerks(VipPerkDisplayElement display, VIPBalancingData data)
	{
		Transform stamina = display.transform.Find("StaminaRefill");
		Assert.Equal(data.StaminaRefill > 0, stamina.gameObject.activeSelf);
		Assert.Equal(data.StaminaRefill.ToString(), stamina.Find("Bonus").GetComponent<TMPro.TextMeshProUGUI>().text);
		Assert.Equal(data.MultiBlitz, display.transform.Find("MultiBlitz").gameObject.activeSelf);
		Assert.Equal(data.InventoryUnlocks > 0, display.transform.Find("InventoryUnlocks").gameObject.activeSelf);
	}
}
