using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SAC.Shared.Enums;

public class RangeBaseAttack : BaseSkill
{
    public RangeBaseAttack(GEUnit unit) : base(unit)
    {
    }

    /// <summary>
    /// Faces the first target before the animation starts; with no valid first target the skill is
    /// cleaned up and nothing plays.
    /// </summary>
    protected override void StartSkillLogic()
    {
        List<GEUnit> targets = GetEnemyTargets();

        if(targets != null && targets.Count > 0 && targets[0] != null)
        {
            m_unit.CurrentTargets = targets;
            m_unit.transform.LookAt(targets[0].transform);
            m_unit.PlayRangeAttack();
        }
        else
        {
            //No targets, cleanting-up this skill.
            Cleanup();
        }
    }

    /// <summary>
    /// Returns information about this projectile in context of the game.
    /// 
    /// Note: This method will be called once, when this skill starts execution, if the attached
    /// unit plays the target before it plays the range-attack animation.
    /// </summary>
    /// <returns>Information about this projectile.</returns>
    /// <param name="projectile">The projectile itself, if a skill requests additional game
    /// data to calculate the projectile information.</param>
    public override ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        Queue<GEUnit> targetQueue = new Queue<GEUnit>();
        List<GEUnit> targets = GetEnemyTargets();

        // Only the first target gets a projectile; with no valid target the queue stays empty.
        if (targets.Count > 0 && targets[0] != null)
        {
            GEUnit target = targets[0];
            targetQueue.Enqueue(target);
        }

        return new ProjectileInformation(targetQueue, m_evadingTargets, HitCallback);
    }

    /// <summary>
    /// Runs when the projectile hits; the ultimate charge is skipped if the unit is gone.
    /// </summary>
    private void HitCallback()
    {
        DoImpact();
        if(m_unit != null)
        {
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + Random.Range(-10, 10);
        }
    }

}
