using UnityEngine;

public class SkillHeroArcherExecute : BaseSkillWithCooldown
{
    public SkillHeroArcherExecute(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        var enemyTargets = GetEnemyTargets(false);

        m_unit.SetAnimatorTrigger("Execute");
        // Targets are assigned even when the list is empty.
        m_unit.CurrentTargets = enemyTargets;

        // target and look priority is determined by config "TargetType" and "LookType", so we can directly set everything here
        if (enemyTargets.Count > 0 && enemyTargets[0] != null)
        {
            m_unit.transform.LookAt(enemyTargets[0].transform);
        }
    }
}
