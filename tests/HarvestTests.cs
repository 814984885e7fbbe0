using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class HarvestTests
{
	[Fact]
	public void AnExpeditionStartedFromTheCampIsClaimedWithItsRewardsAfterItsTime()
	{
		Game.PlayWarrior();
		HarvestUIExpeditionBlind blind = OpenExpeditions();
		ExpeditionBalancingData expedition = (ExpeditionBalancingData)SceneData.GetField(blind, "m_expeditionBalancing");
		blind.OnStartExpedition();
		CharacterData server = TestServer.Server.State.Character("Warrior");
		Game.RunUntil(() => server.CharacterStatsData.CurrentExpedition != null && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		ExpeditionData running = server.CharacterStatsData.CurrentExpedition;
		Assert.Equal(expedition.NameId, running.NameId);
		Assert.Equal(ExpeditionStatus.Started, running.Status);
		Screens.Back("Menu_Camp");
		running.StartTime -= (long)expedition.Duration;
		InventoryData reward = running.Rewards.First(r => r.IsStackable());
		int before = Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype);
		OpenExpeditions().OnStartExpedition();
		Game.RunUntil(() => running.Status == ExpeditionStatus.Claimed && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		Assert.Equal(ExpeditionStatus.Claimed, running.Status);
		Assert.Equal(before + running.Rewards.Where(r => r.Subtype == reward.Subtype).Sum(r => r.Value), Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype));
		Screens.Back("Menu_Camp");
	}

	private static HarvestUIExpeditionBlind OpenExpeditions()
	{
		Screens.Press(FeatureType.Expedition, "Menu_Expedition");
		return Root.Instance.Registry.GetMonoBehaviour<HarvestUIScene>().GetComponentsInChildren<HarvestUIExpeditionBlind>().First(b => ((ExpeditionBalancingData)SceneData.GetField(b, "m_expeditionBalancing")).NameId == "Expedition_Forest");
	}
}
