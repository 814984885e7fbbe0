/*
 * Runs the shadow step that a friend unit performs when an archer skill triggers it. The
 * constructor caches the back-step curve, and SetTeleportRange can replace the balancing range. A
 * cast registers this skill as the unit's additional skill, fires the "ShadowStep" trigger, and
 * queues a slide back followed by impacts. Cleanup removes that registration before the base
 * cleanup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Services;

public class SkillHeroFriendShadowStep: BaseSkill
{
    private float m_teleportRange;

    private AnimationCurve m_backStepCurve;
    private float m_backstepAnimationDuration;
    /// <summary>
    /// Reads the curve at construction, so the unit must already have SkillAnimCurves in its
    /// hierarchy.
    /// </summary>
    public SkillHeroFriendShadowStep(GEUnit unit): base(unit)
    {
        ReadAnimCurves();
    }

    private void ReadAnimCurves()
    {
        SkillAnimCurves curves = m_unit.GetComponentInChildren<SkillAnimCurves>();
        m_backStepCurve = curves.m_BackStepAnimCurve;
        m_backstepAnimationDuration = m_backStepCurve.keys[m_backStepCurve.length - 1].time;
    }
    
    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
        
        if(!parameters.TryGetValue("TeleportRange", out m_teleportRange))
        {
            DebugLog.Error(GetType(), "SkillHeroFriendShadowStep 'TeleportRange' is missing in balancing!");
        }
    }
    
    /// <summary>
    /// Whichever of this setter and InitWithParams runs last decides the range; the archer skills
    /// call this setter right after creating the skill.
    /// </summary>
    public void SetTeleportRange(float range)
    {
        m_teleportRange = range;
    }

    protected override void StartSkillLogic()
    {
        // Clearing leaves exactly two steps: first the slide, then the damage.
        m_logicSteps.Clear();
        
        m_logicSteps.Enqueue(StepDisappear);
        m_logicSteps.Enqueue(StepDoDamage);
        
        m_unit.SetAdditionalSkill(this);
        m_unit.ApplyRootMotion(false);
                
        m_unit.SetAnimatorTrigger("ShadowStep");
    }
    
    public override bool Cleanup(bool forceCleanup = false)
    {
        // The registration is cleared before the base cleanup runs.
        m_unit.SetAdditionalSkill(null);
        return base.Cleanup(forceCleanup);
    }
    
    private void StepDisappear()
    {
	    // slide is passed as true, so the unit moves toward -z whatever its party.
	    m_battlefield.StartCoroutine(MoveUnitBackward(m_unit.UnitTransform, true));
    }
    
    private IEnumerator MoveUnitBackward(Transform unitTransform, bool slide)
    {
        // A null transform ends the coroutine at once.
        if(unitTransform == null)
        {
            yield break;
        }
        
    	yield return null;
        Vector3 chargeStartPosition = unitTransform.position;

        float timer = 0;
        while(timer < m_backstepAnimationDuration)
        {
            timer += Time.deltaTime;
            if(timer > m_backstepAnimationDuration)
            {
                timer = m_backstepAnimationDuration;
            }    
            float doneFactor = timer / m_backstepAnimationDuration;
            float doneValue = m_backStepCurve.Evaluate(doneFactor);

            if (slide)
            {
                // With range 3 and a curve value of 1, the unit ends 3 units back along z.
                unitTransform.position = chargeStartPosition - new Vector3(0, 0, doneValue * m_teleportRange);
            }
        
        	yield return null;                
        }     
    }
    
    private void StepDoDamage()
    {
        DoImpact();
    }
    
}
