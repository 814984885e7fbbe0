using UnityEngine;
using System;
using SAC.Shared.Enums;

/// <summary>
/// Spin skill with three queued damage steps, each applied only if an enemy target exists at that
/// moment. Only the first step reports a miss with combat text; the later steps are silently
/// skipped.
/// </summary>
public class SkillHeroWarriorWhirlwind : BaseSkillWithCooldown
{
	public SkillHeroWarriorWhirlwind(GEUnit unit) : base(unit)
	{
	}

	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();
		m_logicSteps.Clear();
		
		m_logicSteps.Enqueue(FirstDealDamage);
		m_logicSteps.Enqueue(StepDealDamage);
		m_logicSteps.Enqueue(StepDealDamage);

		m_unit.SetAnimatorTrigger("Whirlwind");
	}

	private void FirstDealDamage()
	{
		if (!IsPreconditionFullfilled())
		{
			m_unit.EnqueueCombatText(DIContainer.LocaService.Tr("CombatText_Missed"), TextType.Miss);
		}
		else
		{
			DealDamage();
		}

		// Cleanup is called here only when no further steps remain queued after this first one.
		if (m_logicSteps.Count == 0)
		{
			Cleanup(false);
		}
	}

	private void StepDealDamage()
	{
		if (IsPreconditionFullfilled())
		{
			DealDamage();
		}
	}
	
	private void DealDamage()
	{
		DoImpact();

		if (m_unit != null)
		{
			m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
		}
	}
		
	/// <summary>
	/// Re-evaluated on every step, so each step depends on the targets present at that moment.
	/// </summary>
	public override bool IsPreconditionFullfilled()
	{
		return GetEnemyTargets().Count > 0;
	}
}
