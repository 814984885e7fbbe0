// The start's PvP arena, blitz and dungeon scenes: the camp's buttons for them, the preparation's blitz buttons, the arena's categories, enemy displays and list elements, the dungeon and difficulty blinds.
using System;
using System.Collections;
using System.Reflection;
using SAC.Shared.Enums;
using SacGame;
using UnityEngine;
using static SceneData;

public static class ArenaScenes
{
	private static readonly FeatureType[] s_campFeatures = { FeatureType.Pvp, FeatureType.Dungeon };

	private static readonly EnemyDifficulty[] s_enemySlots = { EnemyDifficulty.LowerEnemy, EnemyDifficulty.HigherEnemy, EnemyDifficulty.HighestEnemy };

	private static readonly InventorySubType[] s_rankRewards = { InventorySubType.Gold, InventorySubType.Diamond, InventorySubType.HonorTokens };

	private const int ListSize = 10;

	private const int Dungeons = 2;

	private const int Difficulties = 3;

	private const int LootPreviews = 3;

	public static void SetUp(GameObject sceneRoot)
	{
		switch (sceneRoot.name)
		{
			case "Menu_Camp":
				foreach (FeatureType feature in s_campFeatures)
				{
					CampScenes.AddFeatureButton(sceneRoot, feature);
				}
				break;
			case "Menu_BattlePreparation":
				BlitzBattleButtonUiElement[] blitzButtons = { NewPart<BlitzBattleButtonUiElement>(sceneRoot, "BlitzOnce"), NewPart<BlitzBattleButtonUiElement>(sceneRoot, "BlitzMulti") };
				SetField(blitzButtons[1], "m_isMultiBlitz", true);
				SetField(sceneRoot.GetComponent<BattlePreparationUIScene>(), "m_blitzBattleButtonUiElements", blitzButtons);
				break;
			case "Menu_PvP":
				SetUpPvP(sceneRoot.GetComponent<PvPUIScene>());
				break;
			case "Popup_PvPRules":
				AddParts<PvPRankRewardListElement>(sceneRoot, sceneRoot.GetComponent<PvPRulesPopupUIScene>(), "m_pvpRankRewardList", ListSize);
				break;
			case "Popup_BattleReport":
				AddParts<PvPBattleReportListElement>(sceneRoot, sceneRoot.GetComponent<PvPBattleReportPopupUIScene>(), "m_battleReportListElements", ListSize);
				break;
			case "Popup_Blitz":
				BlitzBattleRewardPopupUIScene blitz = sceneRoot.GetComponent<BlitzBattleRewardPopupUIScene>();
				AddToPrefab<InventoryBlind>(GetField(blitz, "m_inventoryBlindPrefab"));
				Animator claim = sceneRoot.GetComponent<Animator>();
				RuntimeAnimatorController controller = claim.runtimeAnimatorController;
				AddTriggeredState(controller, "Claim", "Claimed", "Claim");
				controller.AddEvent("Claim", "Claimed", 0.5f, "ClosePopup");
				claim.runtimeAnimatorController = controller;
				SetField(blitz, "m_claimAnimator", claim);
				foreach (InventorySubType currency in new[] { InventorySubType.Gold, InventorySubType.Experience })
				{
					AddEntry(sceneRoot, blitz, "m_currencyRewardDisplay", currency + "Reward", "InventorySubType", currency);
				}
				break;
			case "Menu_Dungeon":
				IList blinds = AddParts<DungeonUiSceneDungeonBlind>(sceneRoot, sceneRoot.GetComponent<DungeonUiScene>(), "m_dungeonBlinds", Dungeons);
				foreach (DungeonUiSceneDungeonBlind blind in blinds)
				{
					for (int i = 0; i < LootPreviews; i++)
					{
						blind.m_lootPreviewImages.Add(NewPart<UnityEngine.UI.Image>(blind.gameObject, "LootPreview" + i));
					}
				}
				break;
			case "Menu_DifficultySelection":
				IList difficulties = AddParts<DungeonDifficultyUIDifficultyBlind>(sceneRoot, sceneRoot.GetComponent<DungeonDifficultyUiScene>(), "m_difficultyBinds", Difficulties);
				foreach (DungeonDifficultyUIDifficultyBlind difficulty in difficulties)
				{
					for (int i = 0; i < LootPreviews; i++)
					{
						AddEntry(difficulty.gameObject, difficulty, "m_lootPreviewElements", "LootPreview" + i);
					}
				}
				break;
		}
	}

	public static void SetUpSlots(CharacterSlotHandler slotHandler)
	{
		Prefabs.AddSlots(slotHandler.m_pvpArenaSlots, slotHandler.m_pvpArenaSetup, 2);
	}

	private static void SetUpPvP(PvPUIScene scene)
	{
		PvPEnemySelection selection = (PvPEnemySelection)GetField(scene.m_categoryArena, "m_pvpEnemySelection");
		for (int i = 0; i < s_enemySlots.Length; i++)
		{
			AddEntry(selection.gameObject, selection, "m_enemyDisplays", "Enemy" + i, "SlotId", i, "EnemyDifficulty", s_enemySlots[i]);
		}
		PvPArenaBottomBar bottomBar = (PvPArenaBottomBar)GetField(scene.m_categoryArena, "m_pvpArenaBottomBar");
		foreach (InventorySubType reward in s_rankRewards)
		{
			AddEntry(bottomBar.gameObject, bottomBar, "m_dailyRankRewards", reward + "RankReward", "InventorySubType", reward);
		}
		foreach (string displayField in new[] { "m_playerCharacterDisplay", "m_enemyCharacterDisplay" })
		{
			object display = GetField(scene.m_categoryArena, displayField);
			GameObject holder = NewChild(scene.m_categoryArena.gameObject, displayField.Substring(2));
			foreach (FieldInfo text in display.GetType().GetFields())
			{
				text.SetValue(display, NewChild(holder, text.Name).AddComponent(text.FieldType));
			}
		}
		AddToPrefab<PvPRewardUIElement>(GetField(scene.m_categoryRewards, "m_pvpRewardUiPrefab"));
		GameObject rankPrefab = (GameObject)GetField(scene.m_categoryRankings, "m_pvpRankingUiElementPrefab");
		AddToPrefab<AnimatedToggle>(rankPrefab);
		AddToPrefab<PvPRankUIElement>(rankPrefab);
		GiveTextsOwnObjects(rankPrefab, false);
		MonoBehaviour[] categories = { scene.m_categoryArena, scene.m_categoryRewards, scene.m_categoryRankings };
		foreach (PvPUiState state in Enum.GetValues(typeof(PvPUiState)))
		{
			GameObject root = categories[(int)state].gameObject;
			Animator animator = root.AddComponent<Animator>();
			animator.runtimeAnimatorController = CategoryController(state == PvPUiState.Arena ? "Visible" : "Hidden");
			AddEntry(scene.gameObject, scene, "m_pvpUiCategories", state + "Category", "PvPUiState", state, "CategoryRoot", root, "CategoryAnimator", animator);
		}
	}

	private static RuntimeAnimatorController CategoryController(string defaultState)
	{
		RuntimeAnimatorController controller = VisibilityController(defaultState);
		controller.AddTransition("Visibility", "Hidden", "Visible", "SetActive");
		return controller;
	}

	private static IList AddParts<T>(GameObject sceneRoot, object target, string listField, int count) where T : Component
	{
		IList list = (IList)GetField(target, listField);
		for (int i = 0; i < count; i++)
		{
			list.Add(NewPart<T>(sceneRoot, typeof(T).Name + i));
		}
		return list;
	}
}
