/*
 * Runs the archer hero's poison shadow step. A cast fires the "ShadowStepPoison" trigger and
 * starts a coroutine that puts friend A and then friend B into a shadow step with this skill's
 * range. It also queues two steps: first impacts are applied and ultimate charge is added, then
 * the hero slides back along z over the curve's duration with the "ShadowStepPoison" material
 * active. InitWithParams must run before a cast, because it reads the teleport range and caches
 * the curve.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Services;

public class SkillHeroArcherShadowStepPoison: BaseSkillWithCooldown
{
    private float m_shadowStepRange;
    private CoreGameplay m_coreGameplay;

    private AnimationCurve m_backStepCurve;
    private float m_backstepAnimationDuration;
    
    public SkillHeroArcherShadowStepPoison(GEUnit unit) : base(unit)
    {
        // Cached once at construction and used for both friends.
        m_coreGameplay = Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>();
    }
    
    private void ReadAnimCurves()
    {
        // Uses the curve's last key time as the slide duration, so the curve needs at least one
        // key.
        SkillAnimCurves curves = m_unit.GetComponentInChildren<SkillAnimCurves>();
        m_backStepCurve = curves.m_BackStepAnimCurve;
        m_backstepAnimationDuration = m_backStepCurve.keys[m_backStepCurve.length-1].time;
    }

    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

        // A missing range is logged and stays 0, so no unit moves.
        if(!parameters.TryGetValue("TeleportRange", out m_shadowStepRange))
        {
            Debug.LogError("SkillHeroArcherShadowStepPoison: TeleportRange is missing ");
        }
        
        ReadAnimCurves();
    }
    
    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        // Leaves exactly two steps queued: impacts, then the slide.
        m_logicSteps.Clear();
        
        m_logicSteps.Enqueue(PlaceTrap);
        m_logicSteps.Enqueue(StepChargeBackward);
        
        m_unit.ApplyRootMotion(false);
        m_unit.SetAnimatorTrigger("ShadowStepPoison");
        m_unit.StartCoroutine(FriendShadowStep());
    }

    
    private IEnumerator FriendShadowStep()
    {
        // A friend that is not initialized is skipped; B follows A by 0.05 s.
        yield return new WaitForSeconds(0.05f);
        if (m_coreGameplay.FriendA.IsInitialized)
        {
            BaseSkill friendSkill = DIContainer.SkillService.CreateNewSkill("SkillHeroFriendShadowStep", m_coreGameplay.FriendA);
            // The friend gets this skill's range only when the created skill has the expected
            // type; its running skills are cancelled before it executes.
            if (friendSkill is SkillHeroFriendShadowStep)
            {
                (friendSkill as SkillHeroFriendShadowStep).SetTeleportRange(m_shadowStepRange);
            }
            m_coreGameplay.FriendA.CancelAllSkills(false, true);
            friendSkill.ExecuteSkill();
        }
        
        yield return new WaitForSeconds(0.05f);
        
        if (m_coreGameplay.FriendB.IsInitialized)
        {
            
            BaseSkill friendSkill = DIContainer.SkillService.CreateNewSkill("SkillHeroFriendShadowStep", m_coreGameplay.FriendB);
            if (friendSkill is SkillHeroFriendShadowStep)
            {
                (friendSkill as SkillHeroFriendShadowStep).SetTeleportRange(m_shadowStepRange);
            }
            m_coreGameplay.FriendB.CancelAllSkills(false, true);
            friendSkill.ExecuteSkill();
            
        }
    }
    
    private void StepChargeBackward()
    {
        m_battlefield.StartCoroutine(MoveUnitBackward());
    }
    
    private IEnumerator MoveUnitBackward()
    {
	    yield return null;

        m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive("ShadowStepPoison", true);
        Vector3 chargeStartPosition = m_unit.UnitTransform.position;

        float timer = 0;
        // Example: with a duration of 0.3 s and 0.1 s frames, doneFactor goes 0.33, 0.67, 1, and
        // the clamp keeps the final value from overshooting.
        while(timer < m_backstepAnimationDuration)
        {
            timer += Time.deltaTime;
            if(timer > m_backstepAnimationDuration)
            {
                timer = m_backstepAnimationDuration;
            }    
            float doneFactor = timer / m_backstepAnimationDuration;
            float doneValue = m_backStepCurve.Evaluate(doneFactor);

	        // Monster and PvP enemy units move toward +z and every other party toward -z.
	        if(m_unit.Stats.Party == UnitParty.Monster || m_unit.Stats.Party == UnitParty.PvPEnemy)
	        {
		        m_unit.UnitTransform.position = chargeStartPosition + new Vector3(0, 0, doneValue * m_shadowStepRange);
	        }
	        else
	        {
		        m_unit.UnitTransform.position = chargeStartPosition - new Vector3(0, 0, doneValue * m_shadowStepRange);
	        }
        
        	yield return null;                
        }
        
        m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive("ShadowStepPoison", false);
        // Set once the slide has finished and the material has been switched off.
        m_unit.HasPositioningSkillBeenTriggered = true;
    }
    
    private void PlaceTrap()
    {
        DoImpact();

        if (m_unit != null)
        {
            // Adds m_ultimateBonus plus a random integer from -10 to 9.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }

    }
    
}
