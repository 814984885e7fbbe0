using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SAC.Shared.Enums;
using Xunit;

public class BattleTests
{
	private const string StageId = "Stage_c1_1_m_normal";

	[Fact]
	public void StageBattleStartedFromBattlePreparationRunsToTheResultScreen()
	{
		StartStageBattle();
		Assert.Equal("Menu_Combat", Game.UiRoot.CurrentState);
		FinishBattle();
	}

	[Fact]
	public void SkillButtonCastsTheHeroSkillOfItsSlot()
	{
		GEUnit hero = StartStageBattle();
		WaitForEnemyInReach(hero);
		BaseSkill skill = Skills(hero)[SkillSlot.Slot1];
		Assert.False(skill.IsSkillActive);
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ExecuteSkill((int)SkillSlot.Slot1);
		Game.RunUntil(() => skill.IsSkillActive, 300);
		Assert.True(skill.IsSkillActive);
		FinishBattle();
	}

	[Fact]
	public void HeroSkillDamagesAnEnemy()
	{
		GEUnit hero = StartStageBattle();
		WaitForEnemyInReach(hero);
		BaseSkill skill = Skills(hero)[SkillSlot.Slot1];
		List<GEUnit> enemies = Enemies();
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ExecuteSkill((int)SkillSlot.Slot1);
		Game.RunUntil(() => skill.IsSkillActive, 300);
		float before = enemies.Sum(e => e.Stats.CurrentHealth);
		Game.RunUntil(() => !skill.IsSkillActive, 300);
		Assert.True(enemies.Sum(e => e.Stats.CurrentHealth) < before);
		FinishBattle();
	}

	[Fact]
	public void MonsterBasicAttackDamagesTheHero()
	{
		GEUnit hero = StartStageBattle();
		float before = hero.Stats.CurrentHealth;
		Game.RunUntil(() => hero.Stats.CurrentHealth < before, 900);
		Assert.True(hero.Stats.CurrentHealth < before);
		FinishBattle();
	}

	private static GEUnit StartStageBattle()
	{
		Game.ReachCamp();
		Array.Find(UnityEngine.Object.FindObjectsOfType<CampFeature>(), f => f.name == "CampFeature_Worldmap").OnFeatureButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 1500);
		BattlePreparationUIScene preparation = Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
		preparation.SetStageId(StageId);
		Game.UiRoot.SwitchUiState("Menu_BattlePreparation");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 1000);
		preparation.StartBattle();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Combat" && !Game.UiRoot.IsInTransition(), 2000);
		return Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>().Hero;
	}

	private static void WaitForEnemyInReach(GEUnit hero)
	{
		Game.RunUntil(() => DIContainer.Targeting.GetTargets(SkillTargetType.NearestEnemyMelee, hero).Count > 0, 900);
	}

	private static void FinishBattle()
	{
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(true);
		Game.RunUntil(() => (Game.UiRoot.CurrentState == "Menu_BattleResult" || Game.UiRoot.CurrentState == "Menu_Defeat") && !Game.UiRoot.IsInTransition(), 3000);
		string result = Game.UiRoot.CurrentState;
		if (result == "Menu_BattleResult")
		{
			Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>().GoBackToCamp();
		}
		else if (result == "Menu_Defeat")
		{
			UnityEngine.Object.FindObjectOfType<BattleLostUIScene>().GoToCamp();
		}
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 2000);
		Assert.Equal("Menu_BattleResult", result);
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
