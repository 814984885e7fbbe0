/*
 * Runs the archer hero's tracer shot: balancing "Range" becomes SkillRange, and a cast turns
 * toward the first enemy target, stores the targets on the unit and fires the "TracerShot"
 * trigger.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SkillHeroArcherTracerShot: BaseSkillWithCooldown, IRangedSkill
{	
	public SkillHeroArcherTracerShot(GEUnit unit) : base(unit)
	{
		
	}

    public float SkillRange { get; set; }
    
    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

        float range;
        // If Range is missing, the error is logged and SkillRange is left as it was, 0 by default.
        if(parameters.TryGetValue("Range", out range))
        {
            SkillRange = range;
        }
        else
        {
             DebugLog.Error(this.GetType() + ": Couldn't find Range-parameter in SkillBalancingData.");
        }        
    }    
    
    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        
        List<GEUnit> targets = GetEnemyTargets();
        // A list that is empty or starts with null skips the turn, but it is still stored as the
        // unit's current targets.
        if (targets.Count > 0 && targets[0] != null)
        {
        	m_unit.transform.LookAt(targets[0].transform);
        }
        m_unit.CurrentTargets = targets;
        m_unit.SetAnimatorTrigger("TracerShot");
    }
}
