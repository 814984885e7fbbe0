/*
 * Charge skill that only sets its base's animator trigger to "BullCharge".
 */
using SAC.Shared.BalancingData;

public class SkillHeroWarriorBullCharge : ChargeSkillBase
{
	public SkillHeroWarriorBullCharge(GEUnit unit) : base(unit)
	{
		m_animatorTriggerName = "BullCharge";
	}
}
