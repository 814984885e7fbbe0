/*
 * Fires 'DivineBlow', queues one damage step, stores enemy targets on the unit and turns it toward
 * the first target.
 */
using UnityEngine;

public class SkillHeroSeraphimDivineBlow : BaseSkillWithCooldown
{
    public SkillHeroSeraphimDivineBlow(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_unit.SetAnimatorTrigger("DivineBlow");
        m_logicSteps.Clear();
        m_logicSteps.Enqueue(StepDoDamage);
        m_unit.CurrentTargets = GetEnemyTargets();

        // An empty list or null first entry leaves the unit's facing unchanged.
        if (m_unit.CurrentTargets.Count > 0 && m_unit.CurrentTargets[0] != null)
        {
            m_unit.transform.LookAt(m_unit.CurrentTargets[0].transform);
        }
    }

    private void StepDoDamage()
    {
        DoImpact();

        if (m_unit != null)
        {
            // Adds the ultimate bonus with a random spread from -10 to +9.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }
    }
}
