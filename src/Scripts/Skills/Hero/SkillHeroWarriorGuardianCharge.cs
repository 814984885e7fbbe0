/*
 * Charge skill that only sets its base's animator trigger to "GuardianCharge".
 */
using SAC.Shared.BalancingData;

public class SkillHeroWarriorGuardianCharge : ChargeSkillBase
{
	public SkillHeroWarriorGuardianCharge(GEUnit unit) : base(unit)
	{
		m_animatorTriggerName = "GuardianCharge";
	}
}
