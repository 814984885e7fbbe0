/*
 * Fires 'Punishment', stores enemy targets and faces the first target. It then queues a target
 * refresh followed by a damage step.
 */
using UnityEngine;

/// <summary>
/// Skill-logic implementation for the skill 'Punishment'.
/// </summary>
public class SkillHeroSeraphimPunishment : BaseSkillWithCooldown
{	
    public SkillHeroSeraphimPunishment(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_unit.SetAnimatorTrigger("Punishment");

        m_logicSteps.Clear();
        // The refresh step makes damage hit the enemies present when the steps run, not those
        // found at start.
        m_logicSteps.Enqueue(FindTargets);
        m_logicSteps.Enqueue(StepDoDamage);

        m_unit.CurrentTargets = GetEnemyTargets();

        // An empty list or null first entry leaves the unit's facing unchanged.
        if(m_unit.CurrentTargets.Count > 0 && m_unit.CurrentTargets[0] != null)
        {
            m_unit.transform.LookAt(m_unit.CurrentTargets[0].transform);
        }
    }

    public void FindTargets()
    {
        m_unit.CurrentTargets = GetEnemyTargets();
    }

    private void StepDoDamage()
    {
        DoImpact();
        if(m_unit != null)
        {
            // Adds the ultimate bonus with a random spread from -10 to +9.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }
    }
}
