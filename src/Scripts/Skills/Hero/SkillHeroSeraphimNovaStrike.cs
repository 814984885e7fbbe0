/*
 * Fires 'NovaStrike' and queues one step that either damages targets or shows a miss.
 */
using UnityEngine;
using SAC.Shared.Enums;

public class SkillHeroSeraphimNovaStrike : BaseSkillWithCooldown
{
    public SkillHeroSeraphimNovaStrike(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_logicSteps.Clear();
        m_logicSteps.Enqueue(FirstDealDamage);
        m_unit.SetAnimatorTrigger("NovaStrike");
    }

    private void FirstDealDamage()
    {
        // Targets are rechecked when the step runs. With none left, a localized 'missed' text
        // replaces the damage.
        if (!IsPreconditionFullfilled())
        {
            m_unit.EnqueueCombatText(DIContainer.LocaService.Tr("CombatText_Missed"), TextType.Dodge);
        }
        else
        {
            DealDamage();
        }

        // With no steps left in the queue, the skill cleans itself up here.
        if (m_logicSteps.Count == 0)
        {
            Cleanup();
        }
    }

    private void DealDamage()
    {
        DoImpact();
        m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
    }

    public override bool IsPreconditionFullfilled()
    {
        return GetEnemyTargets().Count > 0;
    }
}
