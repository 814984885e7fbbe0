/*
 * Runs the archer hero's viper arrow, an area skill. A cast picks AoeEnemy targets, faces the
 * first one and fires the "ViperArrow" trigger. The area queries then centre a circle of AOERadius
 * on that first target for enemies, and return the player plus all friends for the friendly side.
 * Both Range and AOERadius come from balancing in InitWithParams.
 */
using System;
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;

public class SkillHeroArcherViperArrow : BaseSkillWithCooldown, IAoeSkillWithTargetPoint, IRangedSkill
{

    public float SkillRange { get; set; }
    
    private float m_aoeRadius;

    public SkillHeroArcherViperArrow(GEUnit unit) : base(unit)
    {

    }

    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

        float range;
        if(parameters.TryGetValue("Range", out range))
        {
            SkillRange = range;
        }
        else
        {
             DebugLog.Error(this.GetType() + ": Couldn't find Range-parameter in SkillBalancingData.");
        }
        // A missing AOERadius is logged and stays 0.
        if (!parameters.TryGetValue("AOERadius", out m_aoeRadius))
        {
            DebugLog.Error("SkillHeroArcherViperArrow: AOERadius is missing ");
        }
    }
        
    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        // Stored on the unit so that GetAoeEnemyTargets can read the centre later.
        m_unit.CurrentTargets = DIContainer.Targeting.GetTargets(SkillTargetType.AoeEnemy, m_unit, this);
        if (m_unit.CurrentTargets.Count > 0)
        {
            GEUnit targetUnit = m_unit.CurrentTargets[0];
            if (targetUnit != null)
            {
                m_unit.transform.LookAt(targetUnit.transform);
            }
        }
        m_unit.SetAnimatorTrigger("ViperArrow");
    }

    public List<GEUnit> GetAoeEnemyTargets()
    {
        // Reads the list stored by the last cast; with no targets or a null first entry, the
        // result is an empty list.
        GEUnit closestEnemy = m_unit.CurrentTargets != null && m_unit.CurrentTargets.Count > 0 ? m_unit.CurrentTargets[0] : null;
        if (closestEnemy == null)
        {
            return new List<GEUnit>();
        }
        // Centred on the first target's current position, so if that target has moved since the
        // cast, the circle moves with it.
        return DIContainer.Targeting.GetAoeTargets(m_unit, closestEnemy.UnitTransform.position, m_aoeRadius);
    }

    public List<GEUnit> GetAoePlayerTargets()
    {
        return DIContainer.Targeting.GetPlayerAndAllFriends();
    }
}
