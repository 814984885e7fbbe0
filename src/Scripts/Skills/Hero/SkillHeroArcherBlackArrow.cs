/*
 * Ranged archer skill that reads its range from balancing parameters. When started, it faces the
 * first enemy target, fires the BlackArrow animation trigger and stores the targets on the unit.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillHeroArcherBlackArrow : BaseSkillWithCooldown, IRangedSkill
{
    public SkillHeroArcherBlackArrow(GEUnit unit)
        : base(unit)
    {

    }

    /// <summary>
    /// TargetingService reads this through IRangedSkill; while it is 0, ranged target types fall
    /// back to the unit's RangedAttackRange.
    /// </summary>
    public float SkillRange { get; set; }

    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

        float range;
        // If the key is missing, the error is only logged and SkillRange keeps its current value.
        if (parameters.TryGetValue("Range", out range))
        {
            SkillRange = range;
        }
        else
        {
            DebugLog.Error(GetType() + ": Couldn't find Range-parameter in SkillBalancingData.");
        }
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        // target and look priority is determined by config "TargetType" and "LookType", so we can directly set everything here
        var enemyTargets = GetEnemyTargets(false);
        if (enemyTargets.Count > 0 && enemyTargets[0] != null)
        {
            m_unit.transform.LookAt(enemyTargets[0].transform);
        }
        m_unit.SetAnimatorTrigger("BlackArrow");
        m_unit.CurrentTargets = enemyTargets;
    }
}
