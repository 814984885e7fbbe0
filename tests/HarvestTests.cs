using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HarvestTests
{
	[Fact]
	public void StartingAnExpeditionFillsItsProgressBarAndClaimingItWhenFinishedAddsTheRewards()
	{
		HarvestUIExpeditionBlind blind = OpenExpeditions().First(b => Balancing(b).Requirement.All(r => DIContainer.RequirementService.IsRequirementFulfilled(r, Root.Instance.Character.GetFullCharacterData(), Root.Instance.Inventory.GetAllDataUnsorted())));
		ExpeditionBalancingData expedition = Balancing(blind);
		blind.OnStartExpedition();
		Game.RunUntil(() => ControllerContainer.Harvest.CurrentExpedition != null && ControllerContainer.Harvest.CurrentExpedition.Status == ExpeditionStatus.Started, 600);
		Assert.Equal(expedition.NameId, ControllerContainer.Harvest.CurrentExpedition.NameId);
		ExpeditionData running = ServerCharacter().CharacterStatsData.CurrentExpedition;
		Assert.Equal(ExpeditionStatus.Started, running.Status);
		running.StartTime -= (long)expedition.Duration / 2;
		ControllerContainer.Harvest.CurrentExpedition.StartTime = running.StartTime;
		Game.RunUntil(() => ProgressFill(blind) > 0f, 10);
		Assert.InRange(ProgressFill(blind), 0.45f, 0.55f);
		running.StartTime -= (long)expedition.Duration / 2;
		InventoryData reward = running.Rewards.First(r => r.IsStackable());
		int before = Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype);
		blind.OnStartExpedition();
		Game.RunUntil(() => ControllerContainer.Harvest.CurrentExpedition == null || ControllerContainer.Harvest.CurrentExpedition.Status == ExpeditionStatus.Claimed, 600);
		Assert.Equal(ExpeditionStatus.Claimed, running.Status);
		Assert.Equal(before + running.Rewards.Where(r => r.Subtype == reward.Subtype).Sum(r => r.Value), Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype));
	}

	private static HarvestUIExpeditionBlind[] OpenExpeditions()
	{
		Game.ReachCamp();
		HarvestUIScene scene = Root.Instance.Registry.GetMonoBehaviour<HarvestUIScene>();
		scene.Initialize("Menu_Camp", () => Game.UiRoot.SwitchUiState("Menu_Expedition"), null);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Expedition" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Expedition", Game.UiRoot.CurrentState);
		return scene.GetComponentsInChildren<HarvestUIExpeditionBlind>().Where(b => b.gameObject.activeInHierarchy).ToArray();
	}

	private static CharacterData ServerCharacter()
	{
		return TestServer.Server.State.Data.Characters.Single(c => c.CharacterId == Root.Instance.Character.GetCharacterName());
	}

	private static ExpeditionBalancingData Balancing(HarvestUIExpeditionBlind blind)
	{
		return Field<ExpeditionBalancingData>(blind, "m_expeditionBalancing");
	}

	private static float ProgressFill(HarvestUIExpeditionBlind blind)
	{
		return Field<Image>(Field<HarvestUIExpeditionProgressBar>(blind, "m_progressBar"), "m_imgProgress").fillAmount;
	}

	private static T Field<T>(object target, string name)
	{
		return (T)SceneData.GetField(target, name);
	}
}
