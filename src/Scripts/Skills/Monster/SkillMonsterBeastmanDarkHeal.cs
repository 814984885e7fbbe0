/*
 * A mob skill that links the caster to an allied target with a beam while a heal plays, and ends
 * after a timer or when the target dies or is stunned. StartSkillLogic picks the first friendly
 * target and returns the unit to idle when that target is missing, on the other side or dead.
 * StepDoHeal picks the ally again, starts the timeout and applies the impact. CancelSkillBuff
 * undoes everything, using the unit and buff recorded by SetBuffForCancel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillMonsterBeastmanDarkHeal : BaseMobSkill, ISkillCanCancelBuff
{
    private GEUnit m_target;
    private LineConnector m_lineConnector;
    private BuffEffect m_buffToCancel;
    private GEUnit m_unitForBuffCancel;

    public SkillMonsterBeastmanDarkHeal(GEUnit unit) : base(unit) { }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        m_logicSteps.Clear();
        m_logicSteps.Enqueue(StepDoHeal);

        List<GEUnit> allies = GetFriendTargets(false);
        if (allies.Count > 0)
        {
            m_target = allies[0];
        }
        else
        {
            m_target = null;
        }

        // The target must share the caster's side and be alive; otherwise the queued step is
        // dropped and the unit returns to idle.
        if (m_target != null && m_target.Stats.IsPlayersEnemy == m_unit.Stats.IsPlayersEnemy && m_target.Stats.CurrentHealth > 0)
        {
            m_unit.CurrentTargets = new List<GEUnit>();
            m_unit.CurrentTargets.Add(m_target);
            m_unit.transform.LookAt(m_target.transform);

            m_unit.SetAnimatorTrigger("DarkHeal");
            m_unit.SetAnimatorBool("DarkHeal_Loop", true);

            // The beam's LineConnector is looked up once and then cached.
            if (m_lineConnector == null && m_unit.GetComponentInChildren<DarkHealTargetHelper>() != null)
            {
                m_lineConnector = m_unit.GetComponentInChildren<DarkHealTargetHelper>().m_target;
            }
            if (m_lineConnector == null)
            {
                Debug.LogError("LineConnnector is null!");
            }
            else
            {
                m_lineConnector.m_EndPosition = m_target.UnitBodyTransform;
            }
        }
        else
        {
            m_logicSteps.Clear();
            Cleanup();
            m_unit.TryChangeStateToIdle();
        }
    }

    /// <summary>
    /// Waits for the first enemy impact's BuffDuration when it is positive, otherwise 5 seconds,
    /// then cancels the skill.
    /// </summary>
    private IEnumerator ResetDarkHealLoop()
    {
        float duration = 5.0f;

        if (m_skillEnemyImpacts.Count > 0 && m_skillEnemyImpacts[0].SkillImpactBalancing.BuffDuration > 0)
        {
            duration = m_skillEnemyImpacts[0].SkillImpactBalancing.BuffDuration;
        }

        yield return new WaitForSeconds(duration);

        CancelSkillBuff();
    }

    private void StepDoHeal()
    {
        // Allies are queried again because the target may have changed since StartSkillLogic.
        List<GEUnit> allies = GetFriendTargets(false);
        if (allies != null && allies.Count > 0 && allies[0] != null && m_unit != null)
        {
            m_target = allies[0];
            m_unit.CurrentTargets = new List<GEUnit>();
            m_unit.CurrentTargets.Add(m_target);
            m_unit.SetAnimatorBool("DarkHeal_Loop", true);

            m_unit.StartCoroutine(ResetDarkHealLoop());

            if (m_lineConnector == null && m_unit.GetComponentInChildren<DarkHealTargetHelper>() != null)
            {
                m_lineConnector = m_unit.GetComponentInChildren<DarkHealTargetHelper>().m_target;
            }
            if (m_lineConnector == null || m_target == null)
            {
                Debug.LogError("LineConnnector is null!");
            }
            else
            {
                m_lineConnector.m_EndPosition = m_target.UnitBodyTransform;
            }
        }
        else
        {
            m_unit.SetAnimatorBool("DarkHeal_Loop", false);
            CancelSkillBuff();
            m_target = null;
        }
        // The impact runs whether or not an ally was found.
        DoImpact();
    }

    /// <summary>
    /// Removes the recorded buff from both the buff and debuff sets of the recorded unit and
    /// unsubscribes from the target's kill and stun events. It then stops the loop animation, hides
    /// the beam and clears the remaining steps.
    /// </summary>
    public void CancelSkillBuff()
    {
        if (m_unitForBuffCancel != null)
        {
            m_unitForBuffCancel.RemoveBuffEffect(m_buffToCancel);
            m_unitForBuffCancel.RemoveDebuffEffect(m_buffToCancel);
        }
        if (m_target != null)
        {
            m_target.Stats.OnUnitKilled -= CancelSkillBuff;
            m_target.Stats.OnUnitStunned -= CancelSkillBuff;
        }
        if (m_unit != null)
        {
            m_unit.SetAnimatorBool("DarkHeal_Loop", false);
        }

        if (m_lineConnector != null)
        {
            m_lineConnector.gameObject.SetActive(false);
        }
        m_logicSteps.Clear();
        Cleanup();
    }

    /// <summary>
    /// Needs m_target to be set, since it subscribes to that unit's kill and stun events; removing
    /// first keeps one subscription each. The buff is cancelled on the passed unit, which can
    /// differ from m_target.
    /// </summary>
    public void SetBuffForCancel(GEUnit target, BuffEffect buff)
    {
        m_target.Stats.OnUnitKilled -= CancelSkillBuff;
        m_target.Stats.OnUnitKilled += CancelSkillBuff;

        m_target.Stats.OnUnitStunned -= CancelSkillBuff;
        m_target.Stats.OnUnitStunned += CancelSkillBuff;

        m_unitForBuffCancel = target;
        m_buffToCancel = buff;
    }
}
