/*
 * Ultimate skill that queues three steps: slowing game time to 0.1 under its own reason key,
 * restoring it, then applying impacts. Cleanup restores the time scale as well whenever base
 * cleanup succeeds.
 */
using System;
using UnityEngine;

public class SkillHeroWarriorShockwave : BaseSkill
{
	#region member variables
	private string m_timeScaleReason = "WarriorUlti_";
	#endregion

	public SkillHeroWarriorShockwave(GEUnit unit) : base(unit)
	{
		IsUltimate = true;
		// Appends a random float so that two instances are unlikely to share the reason key that
		// StepTimescaleUp removes.
		m_timeScaleReason += UnityEngine.Random.Range(20f, 100f);
	}

	protected override void StartSkillLogic()
	{
		m_logicSteps.Clear();

		m_logicSteps.Enqueue(StepTimescaleDown);
		m_logicSteps.Enqueue(StepTimescaleUp);
		m_logicSteps.Enqueue(StepDamage);

		// Root motion stays off during the animation and is switched back on in StepDamage.
		m_unit.ApplyRootMotion(false);
		m_unit.SetAnimatorTrigger("Shockwave");
	}

	private void StepTimescaleDown()
	{
		m_root.Gamestate.AddTimeScaleReason(m_timeScaleReason, 0.1f);
		// 1 / 0.1 / 3 is about 3.33, which multiplied by the 0.1 time scale gives roughly a third
		// of normal animation speed.
		m_unit.SetAnimationSpeed(1f / 0.1f / 3f); //setAnimationSpeed take a factor bigger than 0, whereas timescale take factor between 0 and 1, that's why we invert it.
	}

	private void StepTimescaleUp()
	{
		m_unit.SetAnimationSpeed(1);
		m_root.Gamestate.RemoveTimeScaleReason(m_timeScaleReason);
	}

	private void StepDamage()
	{
		m_unit.ApplyRootMotion(true);

		DoImpact();

		if (m_unit != null)
		{
			m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
		}
	}

	public override bool Cleanup(bool forceCleanup = false)
	{
		if (!base.Cleanup(forceCleanup))
		{
			return false;
		}
		// Runs only after base cleanup returns true, removing this skill's time scale reason and
		// resetting animation speed.
		StepTimescaleUp();
		return true;
	}
}
