/*
 * Charge skill that only sets its base's animator trigger to "FuryCharge".
 */
using SAC.Shared.BalancingData;

public class SkillHeroWarriorFuryCharge : ChargeSkillBase
{
	public SkillHeroWarriorFuryCharge(GEUnit unit) : base(unit)
	{
		m_animatorTriggerName = "FuryCharge";
	}
}
