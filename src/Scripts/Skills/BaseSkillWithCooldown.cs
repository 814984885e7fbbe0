/*
 * Adds a time-based cooldown to BaseSkill. Starting a skill sets a deadline in Time.time seconds,
 * shortened by the unit's spirit cooldown reduction, and IsSkillReady compares that deadline with
 * the current time. UpdateSkillCooldownState has to be called repeatedly: during wave or sequence
 * pauses it keeps pushing the deadline ahead by the remaining time, which freezes the countdown.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using System.Collections.Generic;
using UnityEngine;
using ProcParameters = System.Collections.Generic.Dictionary<string, float>;

public abstract class BaseSkillWithCooldown : BaseSkill
{
    /********************
     * Public Functions *
     ********************/
    public BaseSkillWithCooldown(GEUnit unit) : base(unit)
    {
    }

    /*********************
     * Public Functions *
     *********************/
    protected override void StartSkillLogic()
    {
        // An override that skips this base call starts no cooldown.
        SetCooldownTimer(m_coolDown);
    }

    public override float GetSkillCooldownState()
    {
        if (m_cooldownTimer <= Time.time)
        {
            return 0f;
        }
        const float remainingTime = 1;
        if (PlayerPrefs.GetInt("CooldownCheat", 0) == 1 && m_cooldownTimer > remainingTime)
        {
            m_cooldownTimer = Time.time - remainingTime;
        }
        // Returns the remaining time as a fraction of the unreduced cooldown: a 10 second cooldown
        // with 4 seconds left gives 0.4.
        return (m_cooldownTimer - Time.time) / m_coolDown;
    }

    public void SetCooldownTimer(float timer)
    {
        // A cooldown of 10 with a reduction of 0.3 gives a deadline 7 seconds ahead.
        float reducedCooldown = 1.0f - m_unit.Stats.SpiritReducedCooldown.GetAttributeValue(0.0f, -1, 0.0f, 1.0f);
        m_cooldownTimer = timer * reducedCooldown + Time.time;
        m_lastTimerDiff = m_cooldownTimer - Time.time;
    }

    public int GetSkillCooldownTimer()
    {
        // Rounded up and floored at 0, so 2.3 seconds shows as 3.
        return Mathf.Max(0, Mathf.CeilToInt(m_lastTimerDiff));
    }

    public override void UpdateSkillCooldownState()
    {
        base.UpdateSkillCooldownState();

        if (m_root.Gamestate.IsWaitingForNextWave || m_root.Gamestate.IsWaitingForNextSequenceStep)
        {
            m_cooldownTimer = Time.time + m_lastTimerDiff;
        }
        else
        {
            m_lastTimerDiff = m_cooldownTimer - Time.time;
        }
    }
    public override void ResetSkillCooldown()
    {
        // A deadline of 0 makes IsSkillReady true at once, and the negative difference shows as 0.
        m_cooldownTimer = 0;
        m_lastTimerDiff = m_cooldownTimer - Time.time;
    }

    public virtual bool IsSkillReady()
    {
        var isSkillReady = m_cooldownTimer < Time.time;
        return isSkillReady;
    }
    
    float m_cooldownTimer;
    float m_lastTimerDiff;
}
