/*
 * Fires 'IntoTheFray' and queues one step that applies impacts and adds ultimate charge.
 */
using UnityEngine;

public class SkillHeroSeraphimIntoTheFray : BaseSkillWithCooldown
{
    public SkillHeroSeraphimIntoTheFray(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_logicSteps.Clear();
        m_logicSteps.Enqueue(DealDamage);
        m_unit.SetAnimatorTrigger("IntoTheFray");
    }

    private void DealDamage()
    {
        DoImpact();

        m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
    }

    /// <summary>
    /// Usable only while at least one enemy target exists.
    /// </summary>
    public override bool IsPreconditionFullfilled()
    {
        return GetEnemyTargets().Count > 0;
    }
}
