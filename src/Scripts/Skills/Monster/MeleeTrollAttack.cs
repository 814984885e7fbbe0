/*
 * Monster melee attack: it aborts through Cleanup when melee is not possible, otherwise plays the
 * melee animation and queues one step that picks targets at hit time and applies impacts.
 */
using SAC.Shared.BalancingData;
using UnityEngine;
using SAC.Shared.Enums;

public class MeleeTrollAttack : BaseSkill
{
	public MeleeTrollAttack(GEUnit unit) : base(unit)
	{
	}

	protected override void StartSkillLogic()
	{
		if (!m_unit.IsMeleeAttackPossible())
		{
			Cleanup();
			return;
		}

		m_logicSteps.Clear();

		m_logicSteps.Enqueue(StepDoDamage);


		m_unit.PlayMeleeAttack();
	}

	private void StepDoDamage()
	{
		m_unit.CurrentTargets = GetEnemyTargets();

		DoImpact();
	}
}
