/*
 * Monster melee attack without a cooldown. It queues two identical damage steps, so each of two
 * NextStep calls applies the full impact set, and plays the melee animation toward the first
 * living enemy target. If melee is impossible or there is no target, it ends the skill at once and
 * asks the unit to go idle.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeleeBeastmanAttack : BaseSkill
{
    public MeleeBeastmanAttack(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        if (!m_unit.IsMeleeAttackPossible())
        {
            Cleanup();
            m_unit.TryChangeStateToIdle();
            return;
        }

        this.m_logicSteps.Clear();

        this.m_logicSteps.Enqueue(this.StepDoDamage);
        this.m_logicSteps.Enqueue(this.StepDoDamage);

        List<GEUnit> targetsWrapper = GetEnemyTargets(false);
        m_unit.CurrentTargets = targetsWrapper;
        if (targetsWrapper.Count > 0 && targetsWrapper[0] != null)
        {
            this.m_unit.transform.LookAt(targetsWrapper[0].transform);
            m_unit.PlayMeleeAttack();
        }
        else
        {
            this.m_logicSteps.Clear();
            Cleanup();
            m_unit.TryChangeStateToIdle();
        }
    }

    private void StepDoDamage()
    {
        this.DoImpact();
    }
}
