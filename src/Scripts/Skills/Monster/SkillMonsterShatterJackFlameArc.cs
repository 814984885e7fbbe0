/*
 * Monster skill with a 4.0 cooldown timer. It sets the unit to a moving-skill state, fires
 * 'FlameArc' and queues one damage step.
 */
using UnityEngine;

public class SkillMonsterShatterJackFlameArc : BaseMobSkill
{
    public SkillMonsterShatterJackFlameArc(GEUnit unit) : base(unit)
    {
        SetCooldownTimer(4.0f);
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        // The state is set after the base start logic runs.
        m_unit.Stats.SetState(UnitState.UseSkillWithMotion);

        m_logicSteps.Clear();
        m_logicSteps.Enqueue(StepDamage);

        m_unit.SetAnimatorTrigger("FlameArc");
    }

    private void StepDamage()
    {
        DoImpact();
        if(m_unit != null)
        {
            // Adds the ultimate bonus with a random spread from -10 to +9.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + Random.Range(-10, 10);
        }
    }
}
