/*
 * Abstract cooldown skill base for monster skills; it adds nothing to BaseSkillWithCooldown.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

public abstract class BaseMobSkill : BaseSkillWithCooldown
{
    /********************
    * Public Functions *
    ********************/
    public BaseMobSkill(GEUnit unit) : base(unit)
    {}
}
