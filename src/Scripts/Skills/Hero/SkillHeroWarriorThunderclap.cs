/*
 * Area skill: it stores enemy targets on the unit, faces the unit forward instead of toward a
 * target, and queues one step that applies impacts and adds ultimate charge.
 */
using System;
using SAC.Shared.Enums;
using SAC.Shared.BalancingData;

public class SkillHeroWarriorThunderclap : BaseSkillWithCooldown
{
	public SkillHeroWarriorThunderclap(GEUnit unit) : base(unit)
	{
	}

	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();
		
		m_logicSteps.Clear();
		m_logicSteps.Enqueue(StepDoDamage);

		m_unit.CurrentTargets = GetEnemyTargets();
		m_unit.LookForward();

		m_unit.SetAnimatorTrigger("Thunderclap");
	}

	private void StepDoDamage()
	{
		DoImpact();

		if (m_unit != null)
		{
			m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
		}
	}
}
