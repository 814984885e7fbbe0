using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SacGame;
using UnityEngine;
using Xunit;

public class BattleTests
{
	[Fact]
	public void AWonStageRaisesTheHerosExperienceOnTheServerAndLeavesNoBattleBehind()
	{
		EffectTests.StartStageBattle();
		Assert.Equal("Menu_Combat", Game.UiRoot.CurrentState);
		StageBalancingData stage = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(Root.Instance.Gamestate.CurrentStageId);
		int experience = ServerItem(i => i.Subtype == (int)InventorySubType.Experience).Value;
		FinishBattle();
		Assert.Equal(experience + stage.StaminaCost, ServerItem(i => i.Subtype == (int)InventorySubType.Experience).Value);
		Assert.True(ServerCharacter().CharacterStatsData.MapProgress[stage.NameId].StarsByChapterDifficulty[stage.Difficulty] > 0);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Battlefield>());
	}

	[Fact]
	public void ThePotionButtonShowsTheServersPotionsAndHealsTheHeroInAStageBattle()
	{
		GEUnit hero = EffectTests.StartStageBattle();
		InventoryData potion = ServerItem(i => i.Id == ServerCharacter().EquippedItems[InventorySubType.Potion]);
		int potions = potion.Value;
		ConsumableButtonBlind button = (ConsumableButtonBlind)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<MenuConsumable>(), "m_potionButton");
		Game.RunUntil(() => hero.Stats.CurrentHealth < hero.Stats.MaxHealth && !Root.Instance.Gamestate.IsWaitingForNextWave, 900);
		Assert.Equal(potions.ToString(), ((TMPro.TMP_Text)SceneData.GetField(button, "m_amountLabel")).text);
		float health = hero.Stats.CurrentHealth;
		button.GetComponent<AnimatedButton>().onClick.Invoke();
		Assert.True(hero.Stats.CurrentHealth > health);
		int looted = Root.Instance.Gamestate.CurrentStageLoot.Where(l => l.Name == potion.Name).Sum(l => l.Value);
		FinishBattle();
		Assert.Equal(potions - 1 + looted, ServerItem(i => i.Id == potion.Id).Value);
	}

	[Fact]
	public void TwoIronDungeonBattlesInARowThroughTheResultsMapButtonAndAStageBattleAfterThemAreWon()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Dungeon, "Menu_Dungeon");
		for (int battle = 0; battle < 2; battle++)
		{
			IList dungeons = (IList)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<DungeonUiScene>(), "m_dungeonBlinds");
			dungeons.Cast<DungeonUiSceneDungeonBlind>().First(b => ((DungeonBalancingData)SceneData.GetField(b, "m_dungeonBalancing")).NameId == "Dungeon_Iron").OnExploreButtonPressed();
			RunUntilShown("Menu_DifficultySelection");
			((DungeonDifficultyUIDifficultyBlind)((IList)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<DungeonDifficultyUiScene>(), "m_difficultyBinds"))[0]).OnSelectButtonPressed();
			RunUntilShown("Menu_BattlePreparation");
			Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>().StartBattle();
			RunUntilShown("Menu_Combat");
			Assert.NotNull(Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>().Hero.UnitModelLinker);
			Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(true);
			RunUntilShown("Menu_BattleResult");
			Assert.Equal("Menu_BattleResult", Game.UiRoot.CurrentState);
			Transform loot = ((GameObject)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>(), "m_rewardLootGroup")).transform;
			Game.RunUntil(() => loot.GetComponentsInChildren<InventoryBlind>().Any(IsMaterial), 600);
			Assert.Contains(loot.GetComponentsInChildren<InventoryBlind>(), IsMaterial);
			Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>().GoBackToHotSpotMap();
			PvPTests.RunUntilShown("Menu_Dungeon", 3000);
		}
		Assert.True(ServerCharacter().CharacterStatsData.MapProgress["Stage_Dungeon_Iron_1"].StarsByChapterDifficulty[ChapterDifficulty.None] > 0);
		Root.Instance.Registry.GetMonoBehaviour<DungeonUiScene>().OnBackButtonPressed();
		PvPTests.RunUntilShown("Menu_Camp", 3000);
		EffectTests.StartStageBattle();
		FinishBattle();
	}

	[Fact]
	public void SkillButtonCastsTheHeroSkillOfItsSlot()
	{
		GEUnit hero = EffectTests.StartStageBattle();
		WaitForEnemyInReach(hero);
		BaseSkill skill = Skills(hero)[SkillSlot.Slot1];
		Assert.False(skill.IsSkillActive);
		Game.PressUntil(() => Press("SkillButton_Slot1"), () => skill.IsSkillActive, 300);
		Assert.True(skill.IsSkillActive);
		FinishBattle();
	}

	[Fact]
	public void HeroSkillDamagesAnEnemy()
	{
		GEUnit hero = EffectTests.StartStageBattle();
		WaitForEnemyInReach(hero);
		BaseSkill skill = Skills(hero)[SkillSlot.Slot1];
		List<GEUnit> enemies = Enemies();
		Game.PressUntil(() => Press("SkillButton_Slot1"), () => skill.IsSkillActive, 300);
		float before = enemies.Sum(e => e.Stats.CurrentHealth);
		Game.RunUntil(() => !skill.IsSkillActive, 300);
		Assert.True(enemies.Sum(e => e.Stats.CurrentHealth) < before);
		FinishBattle();
	}

	[Fact]
	public void MonsterBasicAttackDamagesTheHero()
	{
		GEUnit hero = EffectTests.StartStageBattle();
		float before = hero.Stats.CurrentHealth;
		Game.RunUntil(() => hero.Stats.CurrentHealth < before, 900);
		Assert.True(hero.Stats.CurrentHealth < before);
		FinishBattle();
	}

	[Fact]
	public void AKilledHeroStandsUpAfterTheRevivePopupSellsAScrollForDiamondsAndWinsAndAPriceAboveTheDiamondsOpensTheMissingCurrencyPopup()
	{
		DebugTests.OpenMenuInTheCamp();
		GEUnit hero = EffectTests.StartStageBattle();
		int diamonds = ServerItem(i => i.Subtype == (int)InventorySubType.Diamond).Value;
		KeyValuePair<InventorySubType, float> price = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>("ReviveScrollInBattle").Price;
		Game.RunUntil(() => hero.Stats.CurrentHealth < hero.Stats.MaxHealth, 900);
		RevivePopupUIScene popup = KillHero();
		Assert.Equal(price.Value.ToString("N0"), CampTests.Text(popup, "m_currencyCostAmountText"));
		popup.transform.Find("ReviveButton").GetComponent<AnimatedButton>().onClick.Invoke();
		Game.RunUntil(() => hero.Stats.CurrentHealth > 0 && !Root.Instance.Gamestate.IsWaitingForNextWave, 600);
		Assert.Equal(hero.Stats.MaxHealth, hero.Stats.CurrentHealth);
		int damageTexts = DamageTextsOver(hero);
		Game.RunUntil(() => DamageTextsOver(hero) > damageTexts, 900);
		Assert.True(DamageTextsOver(hero) > damageTexts);
		Assert.Equal("Menu_Combat", Game.UiRoot.CurrentState);
		Assert.Equal(diamonds - (int)price.Value, ServerItem(i => i.Subtype == (int)InventorySubType.Diamond).Value);
		FinishBattle();
		Assert.Equal(0, DebugTests.Owned("Equipment_Scroll_Revive"));
		EffectTests.StartStageBattle();
		popup = KillHero();
		Assert.Equal((2 * price.Value).ToString("N0"), CampTests.Text(popup, "m_currencyCostAmountText"));
		popup.transform.Find("ReviveButton").GetComponent<AnimatedButton>().onClick.Invoke();
		RunUntilShown("Popup_MissingCurrency");
		Assert.Equal("Popup_MissingCurrency", Game.UiRoot.CurrentState);
		Assert.Equal(diamonds - (int)price.Value, ServerItem(i => i.Subtype == (int)InventorySubType.Diamond).Value);
		Root.Instance.Registry.GetMonoBehaviour<MissingCurrencyPopupUIScene>().CloseMissingCurrencyPopup();
		RunUntilShown("Menu_Defeat");
		UnityEngine.Object.FindObjectOfType<BattleLostUIScene>().GoToCamp();
		RunUntilShown("Menu_Camp");
	}

	private static RevivePopupUIScene KillHero()
	{
		DebugTests.Press("Battle", "Kill Hero");
		RunUntilShown("Popup_Revive");
		Assert.Equal("Popup_Revive", Game.UiRoot.CurrentState);
		return Root.Instance.Registry.GetMonoBehaviour<RevivePopupUIScene>();
	}

	private static int DamageTextsOver(GEUnit unit)
	{
		return Root.Instance.GarbageCollector.GetComponentsInChildren<DamageText>().Count(t => Mathf.Abs(t.transform.position.z - unit.transform.position.z) < 1f && Mathf.Abs(t.transform.position.x - unit.transform.position.x) < 1f);
	}

	internal static void Press(string button)
	{
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
	}

	private static void WaitForEnemyInReach(GEUnit hero)
	{
		Game.RunUntil(() => DIContainer.Targeting.GetTargets(SkillTargetType.NearestEnemyMelee, hero).Count > 0, 900);
	}

	private static void FinishBattle()
	{
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(true);
		RunUntilShown("Menu_BattleResult");
		Assert.Equal("Menu_BattleResult", Game.UiRoot.CurrentState);
		Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>().GoBackToCamp();
		RunUntilShown("Menu_Camp");
	}

	internal static void RunUntilShown(string state)
	{
		Game.RunUntil(() => Game.UiRoot.CurrentState == state && !Game.UiRoot.IsInTransition(), 3000);
	}

	private static bool IsMaterial(InventoryBlind blind)
	{
		InventoryDataPackage package = (InventoryDataPackage)SceneData.GetField(blind, "m_inventoryDataPackage");
		return package != null && package.m_InventoryData.Subtype == (int)InventorySubType.Material_Ingredient;
	}

	internal static CharacterData ServerCharacter()
	{
		return TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName());
	}

	internal static InventoryData ServerItem(Func<InventoryData, bool> match)
	{
		return ServerCharacter().Inventory.First(match);
	}

	private static List<GEUnit> Enemies()
	{
		return UnityEngine.Object.FindObjectsOfType<GEUnit>().Where(u => u.Stats != null && u.Stats.IsPlayersEnemy && u.Stats.CurrentHealth > 0).ToList();
	}

	private static Dictionary<SkillSlot, BaseSkill> Skills(GEUnit hero)
	{
		return (Dictionary<SkillSlot, BaseSkill>)typeof(AIBase).GetField("m_skills", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hero.GetComponent<AIBase>());
	}
}
