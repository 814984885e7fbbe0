/*
 * Runs the archer hero's shadow image skill. A cast fires the "ShadowImage" animation trigger and
 * starts a coroutine that sends each initialized friend into a shadow step. It also queues two
 * logic steps in order: first a shadow image with computed health is spawned and impacts are
 * applied, then the hero slides back along z by the teleport range. InitWithParams must run before
 * any cast, because it reads the image and range values from balancing and caches the curve the
 * slide follows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Services;

public class SkillHeroArcherShadowImage: BaseSkillWithCooldown
{
    private float m_shadowStepRange;
    private float m_imageHealthPerCent;
    private float m_imageHealth;
    private float m_imageLifeTime;
    
    private AnimationCurve m_backStepCurve;
    private float m_backstepAnimationDuration;
    
    public SkillHeroArcherShadowImage(GEUnit unit) : base(unit)
    {
        
    }
    
    /// <summary>
    /// Takes the back-step curve from a SkillAnimCurves component on the unit or its children, and
    /// uses the curve's last key time as the slide duration, so the curve needs at least one key.
    /// </summary>
    private void ReadAnimCurves()
    {
        SkillAnimCurves curves = m_unit.GetComponentInChildren<SkillAnimCurves>();
        m_backStepCurve = curves.m_BackStepAnimCurve;
        m_backstepAnimationDuration = m_backStepCurve.keys[m_backStepCurve.length-1].time;
    }

    
    /// <summary>
    /// Fetched from the registry on every access instead of being cached.
    /// </summary>
    private CoreGameplay m_coreGameplay
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<CoreGameplay>();
        }
    }
    
    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

        if (m_skillEnemyImpacts.Count > 0)
        {
            SkillLogicImpact impactInfo = m_skillEnemyImpacts[0];
            // Health grows by RankupValue for each level above one: Value 100, RankupValue 20 and
            // level 3 give 100 + 20 × 2 = 140, while level 0 or 1 gives 100.
            m_imageHealth = impactInfo.SkillImpactBalancing.Value + (impactInfo.SkillImpactBalancing.RankupValue * Mathf.Max(0, skillLevel-1));
            m_imageLifeTime = impactInfo.SkillImpactBalancing.BuffDuration;
            m_imageHealthPerCent = impactInfo.SkillImpactBalancing.ScaleValue;
            
        }
        else
        {
            DebugLog.Error(GetType(), "No impacts defined", null);
        }

        // If the key is missing, TryGetValue leaves the range at 0, so neither the hero nor the
        // friends move.
        if (!parameters.TryGetValue("TeleportRange", out m_shadowStepRange))
        {
            DebugLog.Error(GetType(), "TeleportRange is missing", null);
        }
        
        ReadAnimCurves();
    }
    
    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        // Clearing first leaves exactly these two steps, with the image before the slide.
        m_logicSteps.Clear();
                
        m_logicSteps.Enqueue(StepDoDamage);
        m_logicSteps.Enqueue(StepChargeBackward);

        m_unit.ApplyRootMotion(false);
        m_unit.SetAnimatorTrigger("ShadowImage");
        
        m_unit.StartCoroutine(FriendShadowStep());
    }
    
    private IEnumerator FriendShadowStep()
    {
        // Friend A starts 0.05 s after the cast and friend B 0.05 s after that.
        yield return new WaitForSeconds(0.05f);
        TriggerShadowStepOnFriend(m_coreGameplay.FriendA);
        yield return new WaitForSeconds(0.05f);
        TriggerShadowStepOnFriend(m_coreGameplay.FriendB);
    }

    private void TriggerShadowStepOnFriend(GEUnit friend)
    {
        if (!friend.IsInitialized)
        {
            return;
        }
        
        BaseSkill friendSkill = DIContainer.SkillService.CreateNewSkill("SkillHeroFriendShadowStep", friend);
        
        // If the created skill is of another type, it keeps its own range.
        SkillHeroFriendShadowStep friendShadowStepSkill = friendSkill as SkillHeroFriendShadowStep;
        if (friendShadowStepSkill != null)
        {
            friendShadowStepSkill.SetTeleportRange(m_shadowStepRange);
        }
        
        friend.CancelAllSkills(false, true);
        friendSkill.ExecuteSkill();
    }
    
    private void StepChargeBackward()
    {
        // Runs on the battlefield's coroutines, so the slide does not depend on the unit's own
        // coroutines.
        m_battlefield.StartCoroutine(MoveUnitBackward());
    }
    
    private IEnumerator MoveUnitBackward()
    {
        yield return null;
        
        m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive("ShadowImage_Clone", true);
        
        Vector3 chargeStartPosition = m_unit.UnitTransform.position;

        float timer = 0;
        // The timer is clamped so the last frame lands exactly on factor 1: with a duration of 0.5
        // s and 0.2 s frames, the factors are 0.4, 0.8 and 1.
        while(timer < m_backstepAnimationDuration)
        {
            timer += Time.deltaTime;
            if(timer > m_backstepAnimationDuration)
            {
                timer = m_backstepAnimationDuration;
            }
            float doneFactor = timer / m_backstepAnimationDuration;
            float doneValue = m_backStepCurve.Evaluate(doneFactor);

            // Monster and PvP enemy units move toward +z and all others toward -z: range 4 and a
            // curve value of 0.5 give an offset of 2.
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
        
        m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive("ShadowImage_Clone", false);
        m_unit.HasPositioningSkillBeenTriggered = true;
    }
    
    private void StepDoDamage()
    {
        if (m_skillEnemyImpacts.Count == 0)
        {
            return;
        }

        // Image health is a share of the hero's max health plus flat health times the impact's
        // skill level: ScaleValue 0.1, MaxHealth 1000, m_imageHealth 140 and level 3 give 100 +
        // 420 = 520.
        float healthPerCent = this.m_imageHealthPerCent * this.m_unit.Stats.MaxHealth;
        float remainingHealth = this.m_imageHealth * this.m_skillEnemyImpacts[0].SkillImpactBalancing.SkillLevel; 
        float totalHealth = healthPerCent + remainingHealth;
        this.m_unit.CreateShadowImage(totalHealth, this.m_imageLifeTime);

        DoImpact();

        if (m_unit != null)
        {
            // The int overload of Random.Range excludes its upper bound, so the charge gains
            // m_ultimateBonus plus an amount from -10 to 9.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }
    }
}
