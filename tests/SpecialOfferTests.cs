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

	private static void AssertPerks(VipPerkDisplayElement display, VIPBalancingData data)
	{
		Transform stamina = display.transform.Find("StaminaRefill");
		Assert.Equal(data.StaminaRefill > 0, stamina.gameObject.activeSelf);
		Assert.Equal(data.StaminaRefill.ToString(), stamina.Find("Bonus").GetComponent<TMPro.TextMeshProUGUI>().text);
		Assert.Equal(data.MultiBlitz, display.transform.Find("MultiBlitz").gameObject.activeSelf);
		Assert.Equal(data.InventoryUnlocks > 0, display.transform.Find("InventoryUnlocks").gameObject.activeSelf);
	}
}
