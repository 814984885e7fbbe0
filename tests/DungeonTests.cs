using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SacGame;
using TMPro;
using UnityEngine;
using Xunit;

public class DungeonTests
{
	[Fact]
	public void TheDungeonScreenListsTheDungeonsAndOpensTheDifficultiesOfTheChosenOne()
	{
		Game.ReachCamp();
		using (new PvPTests.Unlocked(FeatureType.Dungeon))
		{
			CampFeature dungeon = Array.Find(UnityEngine.Object.FindObjectsOfType<CampFeature>(), f => f.name == "CampFeature_Dungeon");
			dungeon.OnFeatureButtonPressed();
			PvPTests.RunUntilShown("Menu_Dungeon", 1500);
			Assert.Equal("Menu_Dungeon", Game.UiRoot.CurrentState);
			List<DungeonBalancingData> dungeons = TestServer.Server.State.Balancing.All<DungeonBalancingData>();
			DungeonUiScene scene = Root.Instance.Registry.GetMonoBehaviour<DungeonUiScene>();
			IList blinds = (IList)PvPTests.Get(scene, "m_dungeonBlinds");
			Assert.Equal(dungeons.Select(d => d.NameId), blinds.Cast<object>().Take(dungeons.Count).Select(b => ((DungeonBalancingData)PvPTests.Get(b, "m_dungeonBalancing")).NameId));
			Assert.Equal(dungeons.Select(d => d.Chances + "/" + d.Chances), blinds.Cast<object>().Take(dungeons.Count).Select(b => ((TMP_Text)PvPTests.Get(b, "m_txtChances")).text));

			DungeonBalancingData chosen = dungeons[0];
			((DungeonUiSceneDungeonBlind)blinds[0]).OnExploreButtonPressed();
			PvPTests.RunUntilShown("Menu_DifficultySelection", 1500);
			Assert.Equal("Menu_DifficultySelection", Game.UiRoot.CurrentState);
			Assert.Equal(chosen.NameId, Root.Instance.Gamestate.CurrentDungeonId);
			DungeonDifficultyUiScene difficulties = Root.Instance.Registry.GetMonoBehaviour<DungeonDifficultyUiScene>();
			IList difficultyBlinds = (IList)PvPTests.Get(difficulties, "m_difficultyBinds");
			for (int i = 0; i < difficultyBlinds.Count; i++)
			{
				DungeonDifficultyUIDifficultyBlind blind = (DungeonDifficultyUIDifficultyBlind)difficultyBlinds[i];
				Assert.Equal(chosen.DifficultyStages.ContainsKey(i + 1), blind.gameObject.activeSelf);
				if (!blind.gameObject.activeSelf)
				{
					continue;
				}
				bool locked = Root.Instance.Character.GetCurrentLevel() < chosen.DifficultyUnlockLevels[i + 1];
				Assert.Equal(!locked, ((AnimatedButton)PvPTests.Get(blind, "m_btnSelect")).interactable);
				Assert.Equal(locked, ((Animator)PvPTests.Get(blind, "m_lockStateAnimator")).GetBool("Locked"));
				IList previews = (IList)PvPTests.Get(blind, "m_lootPreviewElements");
				Assert.Equal(chosen.DifficultyLootPreviews[i + 1].Values.Select(v => DIContainer.LocaService.Tr("txt_" + v.ToLower())),
					previews.Cast<object>().Where(p => ((GameObject)PvPTests.Get(p, "m_LootObjectRoot")).activeSelf).Select(p => ((TMP_Text)PvPTests.Get(p, "m_TxtAmount")).text));
			}
			difficulties.CloseUi();
			PvPTests.RunUntilShown("Menu_Dungeon", 1500);
		}
	}

	[Fact]
	public void AnUnlockedDifficultyOpensTheBattlePreparationWithOneOfItsStagesKeptForTheNextVisit()
	{
		Game.ReachCamp();
		using (new PvPTests.Unlocked(FeatureType.Dungeon))
		{
			DungeonBalancingData chosen = TestServer.Server.State.Balancing.All<DungeonBalancingData>()[0];
			Root.Instance.SACUiLoader.SwitchUiScene<DungeonDifficultyUiScene>(new DungeonDifficultyUiScene.DungeonDifficultyUiSceneParameters { NextUiScene = "Menu_DifficultySelection", PreviousScene = "Menu_Camp", DungeonBalancing = chosen }, true);
			PvPTests.RunUntilShown("Menu_DifficultySelection", 1500);
			DungeonDifficultyUiScene difficulties = Root.Instance.Registry.GetMonoBehaviour<DungeonDifficultyUiScene>();
			DungeonDifficultyUIDifficultyBlind first = (DungeonDifficultyUIDifficultyBlind)((IList)PvPTests.Get(difficulties, "m_difficultyBinds"))[0];
			Assert.True(((AnimatedButton)PvPTests.Get(first, "m_btnSelect")).interactable);
			first.OnSelectButtonPressed();
			PvPTests.RunUntilShown("Menu_BattlePreparation", 1500);
			Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
			DungeonDifficultySetting setting = ControllerContainer.DungeonController.LastDungeonDifficultySetting;
			Assert.Equal(chosen.NameId, setting.DungeonNameId);
			Assert.Equal(1, setting.Difficulty);
			BattlePreparationUIScene preparation = Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
			BattlePreparationUIScene.BpsUiSceneParameters parameters = (BattlePreparationUIScene.BpsUiSceneParameters)PvPTests.Get(preparation, "m_sceneParameters");
			Assert.True(parameters.IsDungeonStage);
			Assert.Contains(parameters.StageId, chosen.DifficultyStages[1]);
			Assert.Equal(parameters.StageId, ControllerContainer.DungeonController.GetNextStageId(setting));
			ControllerContainer.DungeonController.ResetLastStageId();
		}
	}

	[Fact]
	public void UsedChancesLowerTheLeftChancesAndWithNoneLeftExploringOffersARefreshInstead()
	{
		Game.ReachCamp();
		using (new PvPTests.Unlocked(FeatureType.Dungeon))
		{
			DungeonBalancingData dungeon = TestServer.Server.State.Balancing.All<DungeonBalancingData>()[0];
			Dictionary<string, int> used = Root.Instance.Character.GetFullCharacterData().CharacterStatsData.DungeonChancesUsedToday;
			try
			{
				used[dungeon.NameId] = 1;
				Root.Instance.SACUiLoader.SwitchUiScene<DungeonUiScene>(new DungeonUiScene.DungeonUiSceneParameters { NextUiScene = "Menu_Dungeon", PreviousScene = "Menu_Camp" }, true);
				PvPTests.RunUntilShown("Menu_Dungeon", 1500);
				DungeonUiSceneDungeonBlind blind = (DungeonUiSceneDungeonBlind)((IList)PvPTests.Get(Root.Instance.Registry.GetMonoBehaviour<DungeonUiScene>(), "m_dungeonBlinds"))[0];
				Assert.Equal((dungeon.Chances - 1) + "/" + dungeon.Chances, ((TMP_Text)PvPTests.Get(blind, "m_txtChances")).text);
				used[dungeon.NameId] = dungeon.Chances + 1;
				Assert.Equal(0, ControllerContainer.DungeonController.GetLeftChancesForDungeon(dungeon.NameId));
				blind.OnExploreButtonPressed();
				PvPTests.RunUntilShown("Popup_Refresh", 600);
				Assert.Equal("Popup_Refresh", Game.UiRoot.CurrentState);
				ControllerContainer.UiStack.Back();
				PvPTests.RunUntilShown("Menu_Dungeon", 600);
				Assert.Equal("Menu_Dungeon", Game.UiRoot.CurrentState);
			}
			finally
			{
				used.Remove(dungeon.NameId);
			}
		}
	}
}
