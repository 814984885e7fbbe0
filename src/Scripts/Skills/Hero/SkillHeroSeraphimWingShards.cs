/*
 * Ranged skill that sends one projectile through up to three enemies. StartSkillLogic picks and
 * stores the targets. GetProjectileInformation gives the projectile a copy of them with
 * HitCallback attached. Each projectile arrival calls HitCallback, which consumes the front of
 * m_targets, shows misses and damages the target unless it evaded. The range value is read from
 * balancing parameters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SkillHeroSeraphimWingShards : BaseSkillWithCooldown, IRangedSkill
{
    /// <summary>
    /// Set by GetProjectileInformation so HitCallback can read the projectile's CurrentTargets.
    /// </summary>
    private Projectile m_projectile;
    private List<GEUnit> m_targets;
    private bool m_isFirstTarget = true;
    private float m_factor = 1.0f;
    /// <summary>
    /// Read from the 'Range' parameter; when missing, an error is logged and the value keeps its
    /// previous value.
    /// </summary>
    public float SkillRange { get; set; }

    public SkillHeroSeraphimWingShards(GEUnit unit) : base(unit)
    {
    }

    public override void InitWithParams (Dictionary<string, float> parameters, System.Collections.Generic.List<string> friendImpacts, System.Collections.Generic.List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
        
        float range;
        if (parameters.TryGetValue("Range", out range))
        {
            SkillRange = range;
        }
        else
        {
            DebugLog.Error(this.GetType() + ": Couldn't find Range-parameter in SkillBalancingData.", null);
        }
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_targets = GetEnemyTargets ();
        // Keeps the first three targets in GetEnemyTargets order; five enemies become three.
        if(m_targets.Count > 3)
            m_targets.RemoveRange(3, m_targets.Count - 3);

        if (m_targets.Count > 0 && m_targets[0] != null)
        {
            m_unit.UnitTransform.LookAt (m_targets [0].UnitTransform.position);
        }

        m_isFirstTarget = true;
        m_factor = 1.0f;

        // Charge scales with target count. With 3 targets, bonus 20 and a random draw of -4, the
        // gain is 3 * 16 = 48.
        m_unit.Stats.CurrentUltiloadAmount += (m_ultimateBonus + UnityEngine.Random.Range (-10, 10)) * m_targets.Count;

        m_unit.SetAnimatorTrigger ("WingShards");
    }

    public override ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        m_projectile = projectile;
        // The queue is a copy, so the projectile dequeues on its own while HitCallback removes
        // from m_targets in the same order.
        return new ProjectileInformation(new Queue<GEUnit>(m_targets), null, HitCallback);
    }  

    public void HitCallback()
    {
        if (m_targets.Count > 0)
        {
            GEUnit currentTarget = m_targets[0];
            // The front entry is removed before the evasion check, so an evaded target is still
            // consumed.
            m_targets.Remove(currentTarget);

            CleanupTargets(m_projectile.CurrentTargets);
            PlayMissOnEvadingTargets();

            // Evading targets get a miss effect but no damage.
            if(m_evadingTargets.Contains(currentTarget))
            {
                return;
            }

            DoImpactToSingleEnemy(currentTarget, skillRangeBasedDamageModifier: 1.0f);

            // After the first damaging hit, m_factor drops from 1.0 to 0.5 and stays there for
            // later hits.
            if (m_isFirstTarget)
            {
                m_isFirstTarget = false;
                m_factor = m_factor / 2.0f;
            }
        }
    }
}
