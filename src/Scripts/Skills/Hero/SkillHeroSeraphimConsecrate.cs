/*
 * Queues one damage step and fires the 'Consecrate' trigger; the step applies impacts and adds
 * ultimate charge.
 */
using UnityEngine;

public class SkillHeroSeraphimConsecrate : BaseSkillWithCooldown
{
    public SkillHeroSeraphimConsecrate(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_logicSteps.Clear();
        m_logicSteps.Enqueue(StepDoDamage);

        m_unit.SetAnimatorTrigger("Consecrate");
    }

    private void StepDoDamage()
    {
        DoImpact();
        if(m_unit != null)
        {
            // Integer Random.Range excludes the upper bound, so the spread is -10 to +9.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }
    }
}
