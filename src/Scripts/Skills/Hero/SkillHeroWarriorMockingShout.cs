/*
 * Shout skill that fires the MockingShout animation and queues one step that applies the skill's
 * impacts and adds ultimate charge. Unlike the strike skills it stores no targets on the unit, and
 * its InitWithParams and GetSkillCooldownState overrides only forward to the base.
 */
using System;
using SAC.Shared.Enums;
using System.Collections.Generic;

public class SkillHeroWarriorMockingShout : BaseSkillWithCooldown
{
	public SkillHeroWarriorMockingShout(GEUnit unit) : base(unit)
	{
	}

	public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
	{
		base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
	}

	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();

		m_logicSteps.Clear();
		m_logicSteps.Enqueue(StepDealDamage);

		m_unit.SetAnimatorTrigger("MockingShout");
	}

	private void StepDealDamage()
	{
		DoImpact();

		if (m_unit != null)
		{
			// The integer random range is -10 to 9, added to m_ultimateBonus.
			m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
		}
	}
	public override float GetSkillCooldownState()
	{
		return base.GetSkillCooldownState();
	}
}
