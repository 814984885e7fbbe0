/*
 * Melee strike skill: on start it fires the Smash animation, queues one damage step, stores enemy
 * targets on the unit and faces the first.
 */
using UnityEngine;
using System;
using SAC.Shared.Enums;
using SAC.Shared.BalancingData;

public class SkillHeroWarriorSmashStrike : BaseSkillWithCooldown
{
	public SkillHeroWarriorSmashStrike(GEUnit unit) : base(unit)
	{
	}

	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();

		m_unit.SetAnimatorTrigger("Smash");
		m_logicSteps.Clear();
		m_logicSteps.Enqueue(StepDoDamage);

		m_unit.CurrentTargets = GetEnemyTargets();
		// Uses Unity's implicit bool check on the first target instead of a plain null comparison.
		if (m_unit.CurrentTargets != null && m_unit.CurrentTargets.Count > 0 && m_unit.CurrentTargets[0])
		{
			m_unit.transform.LookAt(m_unit.CurrentTargets[0].transform);
		}
	}

	private void StepDoDamage()
	{
		DoImpact();

		if (m_unit != null)
		{
			// Adds m_ultimateBonus plus an integer roll from -10 to 9.
			m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
		}
	}
}
