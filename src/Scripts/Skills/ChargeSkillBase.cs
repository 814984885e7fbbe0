/*
 * A charge skill that first slows game time, then sends the unit forward and resolves a hit or a
 * miss depending on how the movement ended. StartSkillLogic queues the slow-down step and the
 * charge step. The charge step removes the slow-down and runs MoveUnit, which polls the movement
 * state and queues HitEffect when the movement was interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.Enums;

public class ChargeSkillBase : PositioningSkillBase
{
    /// <summary>
    /// The unit's IsPlayersEnemy flag is appended, giving "ChargeSkill_True" or
    /// "ChargeSkill_False", so charges from each side hold separate time-scale reasons.
    /// </summary>
    private string m_timeScaleReason = "ChargeSkill_";

    protected string m_animatorTriggerName = string.Empty;

    public ChargeSkillBase(GEUnit unit) : base(unit)
    {
        m_timeScaleReason += unit.Stats.IsPlayersEnemy;
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        m_logicSteps.Clear();
        m_logicSteps.Enqueue(StepTimescaleDown);
        m_logicSteps.Enqueue(StepChargeForward);

        m_unit.LookForward();
        if (!string.IsNullOrEmpty(m_animatorTriggerName))
        {
            m_unit.SetAnimatorTrigger(m_animatorTriggerName);
        }

        m_unit.HasPositioningSkillBeenTriggered = true;
    }

    private void StepTimescaleDown()
    {
        m_root.Gamestate.AddTimeScaleReason(m_timeScaleReason, 0.1f);
    }

    private void StepChargeForward()
    {
        List<GEUnit> targets = GetEnemyTargets(false);
        m_unit.CurrentTargets = targets;

        m_root.Gamestate.RemoveTimeScaleReason(m_timeScaleReason);
        SetChargeLoopBool(true);

        m_battlefield.StartCoroutine(MoveUnit());
    }

    /// <summary>
    /// Starts the base movement on the battlefield and checks its state once per frame until it is
    /// no longer IsMoving.
    /// </summary>
    protected override IEnumerator MoveUnit()
    {
        m_battlefield.StartCoroutine(base.MoveUnit());

        while (m_movementState == MovementState.IsMoving)
        {
            yield return null;
        }

        if (m_movementState == MovementState.Interrupted)
        {
            m_logicSteps.Enqueue(HitEffect);
            m_unit.SetAnimatorBool("Charge_Hit", true);
        }
        else if (m_movementState == MovementState.MaxDistanceReached)
        {
            m_unit.SetAnimatorBool("Charge_Hit", false);
            m_unit.EnqueueCombatText(DIContainer.LocaService.Tr("CombatText_Missed"), TextType.ParticleText_Missed);
        }

        SetChargeLoopBool(false);
    }

    private void SetChargeLoopBool(bool active)
    {
        if (m_unit.Stats.Party == UnitParty.Hero)
        {
            m_unit.SetAnimatorBool("Charge_Loop", active);
        }
    }

    private void HitEffect()
    {
        DoImpact();
        if (m_unit == null)
        {
            return;
        }
        // Random.Range with ints excludes the upper bound, so the random part of the bonus is -10
        // to +9.
        m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + Random.Range(-10, 10);
        m_unit.SetAnimatorBool("Charge_Hit", false);
    }

    /// <summary>
    /// Removes the time-scale reason so a skill cleaned up mid-charge does not leave the game
    /// slowed; this is skipped when base cleanup refuses.
    /// </summary>
    public override bool Cleanup(bool forceCleanup = false)
    {
        if (!base.Cleanup(forceCleanup))
        {
            return false;
        }
        m_root.Gamestate.RemoveTimeScaleReason(m_timeScaleReason);
        return true;
    }
}
