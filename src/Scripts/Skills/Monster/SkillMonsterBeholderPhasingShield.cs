/*
 * A mob skill that plays the "Skill" animation, then applies its impact and adds the ultimate
 * bonus plus a random -10 to +9 to the unit's charge.
 */
using UnityEngine;

public class SkillMonsterBeholderPhasingShield : BaseMobSkill
{
    public SkillMonsterBeholderPhasingShield(GEUnit unit) : base(unit) { }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        m_logicSteps.Clear();
        m_logicSteps.Enqueue(StepDamage);

        m_unit.SetAnimatorTrigger("Skill");
    }

    private void StepDamage()
    {
        DoImpact();
        if (m_unit != null)
        {
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + Random.Range(-10, 10);
        }
    }
}
