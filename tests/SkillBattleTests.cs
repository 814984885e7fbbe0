using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SAC.Shared.Enums;
using Xunit;

public class SkillBattleTests
{
	private static readonly SkillSlot[] s_slots = { SkillSlot.Skill1, SkillSlot.Skill2, SkillSlot.Skill3, SkillSlot.Ultimate };

	[Theory]
	[InlineData(ClassSelection.Seraphim)]
	[InlineData(ClassSelection.Warrior)]
	[InlineData(ClassSelection.Archer)]
	public void EverySkillButtonOfTheHeroCastsItsSkillOnEnemies(ClassSelection heroClass)
	{
		Game.PlayHero(heroClass);
		GEUnit hero = EffectTests.StartStageBattle();
		UnityEngine.UI.Button next = (UnityEngine.UI.Button)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<WaitForUserInput>(), "m_continue");
		List<string> failed = new List<string>();
		foreach (SkillSlot slot in s_slots)
		{
			BaseSkill skill = Skills(hero)[slot];
			Game.PressUntil(() => { if (next.gameObject.activeInHierarchy) next.onClick.Invoke(); }, () => skill.GetEnemyTargets(false).Count > 0 && skill.GetSkillCooldownState() <= 0f, 900);
			List<GEUnit> enemies = Enemies();
			float before = enemies.Sum(e => e.Stats.CurrentHealth);
			Game.PressUntil(() => BattleTests.Press(slot == SkillSlot.Ultimate ? "ultimateSkillButtonBlind/UltiSkillButton" : "SkillButton_" + slot.ToString().Replace("Skill", "Slot")), () => skill.IsSkillActive, 300);
			bool cast = skill.IsSkillActive;
			Game.RunUntil(() => !skill.IsSkillActive, 600);
			if (!cast || enemies.Sum(e => e.Stats.CurrentHealth) >= before)
			{
				failed.Add(skill.GetType().Name + (cast ? " did no damage" : " was not cast"));
			}
		}
		LeaveBattle();
		Assert.Empty(failed);
	}

	[Fact]
	public void AMonsterSkillHitsTheHero()
	{
		Game.PlayHero(ClassSelection.Seraphim);
		GEUnit hero = EffectTests.StartStageBattle();
		BaseSkill hit = null;
		float health = hero.Stats.CurrentHealth;
		Game.RunUntil(() =>
		{
			List<BaseSkill> active = Enemies().Select(e => e.GetComponent<AIBase>().m_LastSkill).Where(s => s != null && s.IsSkillActive).ToList();
			if (hero.Stats.CurrentHealth < health && active.Count > 0 && active.All(s => s is BaseMobSkill))
			{
				hit = active[0];
			}
			health = hero.Stats.CurrentHealth;
			return hit != null;
		}, 3000);
		LeaveBattle();
		Assert.NotNull(hit);
	}

	internal static void LeaveBattle()
	{
		BattleTests.Press("PauseButton");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Pause" && !Game.UiRoot.IsInTransition(), 600);
		UnityEngine.Object.FindObjectOfType<PauseUIScene>().GoToCamp();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 2000);
		Game.RunUntil(() => false, 100);
		WorldMapTests.MapBackToCamp();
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
