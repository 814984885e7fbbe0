using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillHeroSeraphimRayOfLight : BaseSkillWithCooldown
{
    AnimationCurve m_rayAnimCurve;
    float m_rotationAnimDuration;
    
    public SkillHeroSeraphimRayOfLight(GEUnit unit) : base(unit)
    {
        //Init animation curves
        ReadAnimCurves();
    }

    private CoreGameplay m_coreGameplay { get { return m_root.Registry.GetMonoBehaviour<CoreGameplay>(); } }

    private void ReadAnimCurves(){
        
        SkillAnimCurves skillAnimCurves = m_unit.GetComponentInChildren<SkillAnimCurves>();
        
        //Init animation curves from serialized data
        m_rayAnimCurve = skillAnimCurves.m_SeraphimRayOfLightAnimCurve; 
        
        //Set synchronous durations for animation curve run-time
        m_rotationAnimDuration = m_rayAnimCurve.keys[m_rayAnimCurve.length-1].time;
    }

    public override float GetSkillCooldownState()
    {
        if (m_unit.Stats.PreferRangedCombat)
        {
            return 1.0f;
        }
        return base.GetSkillCooldownState();
    }

    /// <summary>
    /// Called to start the skill - do an attack that damages enemy units in all three lanes with different range.
    /// </summary>
    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_logicSteps.Clear();

        m_logicSteps.Enqueue(StepRotateHero);
        m_logicSteps.Enqueue(DamageToSecondLane);
        m_logicSteps.Enqueue(DamageToLastLane);

        m_unit.UnitTransform.localEulerAngles = m_unit.Stats.IsPlayersEnemy ? new Vector3(0.0f, 160.0f, 0.0f) : new Vector3(0.0f, -20.0f, 0.0f);
        List<GEUnit> allEnemies = m_battlefield.GetAllUnitsInLane((int)UnityBattlefieldController.BattlefieldLane.Front);
        m_unit.CurrentTargets = allEnemies;
        m_unit.SetAnimatorTrigger("RayOfLight");
    }

    private void StepRotateHero()
    {
        m_battlefield.StartCoroutine(TurnUnitAround());
    }

    IEnumerator TurnUnitAround()
    {
        if (m_unit.CurrentTargets != null)
        {
            CleanupTargets(m_unit.CurrentTargets);
        }
        PlayMissOnEvadingTargets();

        yield return null;

        DoImpactToFriends();
        DamageToFirstLane();

        float timer = 0.0f;
        
        while (timer < m_rotationAnimDuration)
        {
            timer += Time.deltaTime;
        
            if (timer > m_rotationAnimDuration) timer = m_rotationAnimDuration;
            
            float doneFactor = timer / m_rotationAnimDuration;
            
            float doneValue = m_rayAnimCurve.Evaluate(doneFactor);
            
            m_unit.UnitTransform.localEulerAngles = m_unit.Stats.IsPlayersEnemy ? new Vector3(0.0f, 160.0f + (40.0f * doneValue), 0.0f) : new Vector3(0.0f, -20.0f + (40.0f * doneValue), 0.0f);
            
            yield return null;
        }
    }

    private void DamageToFirstLane()
    {
        if(m_unit != null)
        {
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + Random.Range(-10, 10);
        }

        DamageToLane((int)UnityBattlefieldController.BattlefieldLane.Front, m_coreGameplay.FriendA);
    }

    private void DamageToSecondLane()
    {
        DamageToLane((int)UnityBattlefieldController.BattlefieldLane.Second, m_coreGameplay.Hero);
    }

    private void DamageToLastLane()
    {
        DamageToLane((int)UnityBattlefieldController.BattlefieldLane.Back, m_coreGameplay.FriendB);
    }

    /// <summary>
    /// Deal damage and set combat texts for a specified lane.
    /// </summary>
    /// <param name="laneNumber"> Target lane/range. </param>
    /// <param name="pvpChar"> Units that must be spare in PvPMode. </param>
    private void DamageToLane(int laneNumber, GEUnit pvpChar)
    {
        List<GEUnit> targets = new List<GEUnit>(); 
        
        //For pve add all units from this lane. For pvp add only first enemy character.
        if (!m_unit.Stats.IsPlayersEnemy)
        {
            targets = m_battlefield.GetAllUnitsInLane(laneNumber);
        }
        else 
        {
			//If character is initialized in PvP
			if (pvpChar.IsInitialized)
			{				
				targets.Add(pvpChar);
            }
            else
            {
                return;
            }
        }

        m_unit.CurrentTargets = targets;
        DealDamage();
    }

	/// <summary>
	/// Deal damage for all targets in this attack.
	/// </summary>
    private void DealDamage()
    {
        if(m_unit.CurrentTargets == null || m_unit.CurrentTargets.Count == 0)
        {
            return;
        }

        foreach (var unit in m_unit.CurrentTargets)
        {
            DoImpactToSingleEnemy(unit, skillRangeBasedDamageModifier: 1.0f);
        }
    }
}
