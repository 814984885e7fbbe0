/*
 * Monster skill that is ready only when the base allows it and a target is in front of the unit in
 * the same lane. It fires the "Skill" trigger and queues one step that picks targets at hit time
 * and applies impacts.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

public class SkillMonsterTrollClubSmash : BaseMobSkill
{
	public SkillMonsterTrollClubSmash(GEUnit unit) : base(unit)
	{
	}

	public override bool IsSkillReady()
	{
		return base.IsSkillReady() && DIContainer.Targeting.GetTargets(SkillTargetType.InFrontOfUnitInSameLane, m_unit).Count > 0;
	}

	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();

		m_logicSteps.Clear();
		m_logicSteps.Enqueue(StepDoDamage);

		m_unit.SetAnimatorTrigger("Skill");
	}

	private void StepDoDamage()
	{
		m_unit.CurrentTargets = GetEnemyTargets();
		DoImpact();
	}
}
