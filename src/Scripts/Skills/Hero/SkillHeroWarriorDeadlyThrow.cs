/*
 * Thrown projectile skill that hits its enemy targets one after another, the first at full impact
 * factor and the rest at half. StartSkillLogic collects the targets, faces the first one and
 * grants ultimate charge for all of them up front. GetProjectileInformation gives the projectile a
 * queue copy of those targets together with HitCallback, which consumes m_targets from the front
 * on each hit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SAC.Shared.Enums;
using System.Collections;

public class SkillHeroWarriorDeadlyThrow : BaseSkillWithCooldown, IRangedSkill
{
    public float SkillRange { get; set; }
	
    private Projectile m_projectile;
	private List<GEUnit> m_targets;
	private bool m_isFirstTarget = true;
	/// <summary>
	/// Impact multiplier: 1 for the first non-evaded hit and 0.5 afterwards; it is reset on every
	/// start.
	/// </summary>
	private float m_factor = 1f;

    public SkillHeroWarriorDeadlyThrow(GEUnit unit) : base(unit)
	{
	}

    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

        float range;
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

		m_targets = GetEnemyTargets();
		if (m_targets.Count > 0 && m_targets[0] != null)
		{
			m_unit.UnitTransform.LookAt(m_targets[0].UnitTransform.position);
		}
		m_isFirstTarget = true;
		m_factor = 1f;
		// Charge scales with the target count, e.g. bonus 20, roll 3 and four targets gives 92.
		m_unit.Stats.CurrentUltiloadAmount += (m_ultimateBonus + UnityEngine.Random.Range(-10, 10)) * m_targets.Count;
		m_unit.SetAnimatorTrigger("DeadlyThrow");
	}

	public override ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        m_projectile = projectile;
        // A new queue is built, so the projectile's queue and m_targets are consumed separately.
        return new ProjectileInformation(new Queue<GEUnit>(m_targets), null, HitCallback, true);
    }

    public void HitCallback()
    {
		if (m_targets.Count > 0)
		{
			GEUnit unit = m_targets[0];
			m_targets.Remove(unit);
			CleanupTargets(m_projectile.CurrentTargets);
			PlayMissOnEvadingTargets();
			
			// An evading target is dropped without impact and m_isFirstTarget stays true, so the
			// next target still gets the full factor.
			if (m_evadingTargets.Contains(unit)) return; 
			
			DoImpactToSingleEnemy(unit, m_factor);
			if(m_isFirstTarget)
			{
				m_isFirstTarget = false;
				m_factor /= 2f;
			}
		}
    }
}
