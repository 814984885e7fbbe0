using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class HarvestTests
{
	[Fact]
	public void ARecalledExpeditionGrantsWhatItGatheredAndAFinishedOneIsCollectedWithAllItsRewards()
	{
		Game.PlayWarrior();
		HarvestUIExpeditionBlind blind = OpenExpeditions();
		ExpeditionBalancingData expedition = (ExpeditionBalancingData)SceneData.GetField(blind, "m_expeditionBalancing");
		Assert.Equal(new[] { "Medium", "Low" }, Loot(blind));
		ExpeditionData running = Start(blind, expedition);
		Assert.Equal(DIContainer.LocaService.Tr("txt_expedition_recall"), CampTests.Text(blind, "m_txtStartButton"));
		Assert.Equal(DIContainer.LocaService.Tr("txt_Expedition_Forest_name"), CampTests.Text(blind, "m_txtHeader"));
		Assert.Equal(new[] { true, false }, BarAndTimerShown(blind));
		running.StartTime -= 2 * expedition.UpdateFrequency;
		Root.Instance.Character.GetFullCharacterData().Timers[TimerType.ExpeditionUpdateTimestamp] -= expedition.UpdateFrequency;
		Game.RunUntil(() => Loot(blind).Length > 0 && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		Assert.Equal(running.Rewards.Select(r => r.Value.ToString()), Loot(blind));
		InventoryData gold = BattleTests.ServerItem(i => i.Subtype == (int)InventorySubType.Gold);
		int before = gold.Value;
		int all = TestServer.Server.State.Data.Expeditions[expedition.NameId].Items.Where(r => r.Subtype == gold.Subtype).Sum(r => r.Value);
		blind.OnStartExpedition();
		Game.RunUntil(() => Root.Instance.Character.GetFullCharacterData().CharacterStatsData.CurrentExpedition == null, 600);
		int gathered = running.Rewards.Where(r => r.Subtype == gold.Subtype).Sum(r => r.Value);
		Assert.Equal(ExpeditionStatus.Claimed, running.Status);
		Assert.InRange(gathered, 1, all - 1);
		Assert.Equal(before + gathered, gold.Value);
		Assert.Equal(gold.Value, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold));
		Assert.Equal(DIContainer.LocaService.Tr("txt_expedition_start"), CampTests.Text(blind, "m_txtStartButton"));
		Assert.Equal(new[] { false, true }, BarAndTimerShown(blind));
		running = Start(blind, expedition);
		running.StartTime -= (long)expedition.Duration;
		Root.Instance.Character.GetFullCharacterData().Timers[TimerType.ExpeditionUpdateTimestamp] -= expedition.UpdateFrequency;
		Game.RunUntil(() => Root.Instance.Character.GetFullCharacterData().CharacterStatsData.CurrentExpedition.Status == ExpeditionStatus.Finished && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		Assert.Equal(DIContainer.LocaService.Tr("txt_expedition_collect"), CampTests.Text(blind, "m_txtStartButton"));
		Assert.NotEqual("txt_expedition_collect", CampTests.Text(blind, "m_txtStartButton"));
		before = gold.Value;
		blind.OnStartExpedition();
		Game.RunUntil(() => running.Status == ExpeditionStatus.Claimed && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		Assert.Equal(before + all, gold.Value);
		Screens.Back("Menu_Camp");
	}

	private static ExpeditionData Start(HarvestUIExpeditionBlind blind, ExpeditionBalancingData expedition)
	{
		CharacterData server = BattleTests.ServerCharacter();
		blind.OnStartExpedition();
		Game.RunUntil(() => server.CharacterStatsData.CurrentExpedition != null && server.CharacterStatsData.CurrentExpedition.Status == ExpeditionStatus.Started && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		Assert.Equal(expedition.NameId, server.CharacterStatsData.CurrentExpedition.NameId);
		return server.CharacterStatsData.CurrentExpedition;
	}

	private static bool[] BarAndTimerShown(HarvestUIExpeditionBlind blind)
	{
		return new[] { "m_progressBar", "m_txtTimer" }.Select(f => ((Component)SceneData.GetField(blind, f)).gameObject.activeInHierarchy).ToArray();
	}

	private static string[] Loot(HarvestUIExpeditionBlind blind)
	{
		return ((Transform)SceneData.GetField(blind, "m_rewardContainer")).GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();
	}

	private static HarvestUIExpeditionBlind OpenExpeditions()
	{
		Screens.Press(FeatureType.Expedition, "Menu_Expedition");
		return Root.Instance.Registry.GetMonoBehaviour<HarvestUIScene>().GetComponentsInChildren<HarvestUIExpeditionBlind>().First(b => ((ExpeditionBalancingData)SceneData.GetField(b, "m_expeditionBalancing")).NameId == "Expedition_Forest");
	}
}
