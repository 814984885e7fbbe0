/*
 * Friendly hero AI that decides each call whether to cast. It skips while moving forward, randomly
 * about 35% of the time, or while silenced. The ultimate fires whenever it is ready and a living
 * enemy exists. Otherwise, no more than every 3 seconds, it tries Combo, Skill2 and Skill3 when
 * the weighted target count is at least 2.
 */
using SAC.Shared.Enums;
using UnityEngine;

public class AIFriend : AINpc
{
    private float m_skillTimer = 0;
    private float m_skillTimerInterval = 3;

    protected override void Start()
    {
        base.Start();

        // The first timed check is delayed by lane plus interval, so lane 2 waits 5 seconds,
        // staggering friends on different lanes.
        m_skillTimer = Time.time + m_unit.Stats.CurrentLane + m_skillTimerInterval;
    }

    protected override bool IsSkillPossible(out BaseSkill skill)
    {
        // Random.Range(0f,1f) < 0.35 skips about 35% of the calls, which also delays the ultimate.
        if (m_unit.Stats.State == UnitState.MoveForward || Random.Range(0f, 1f) < 0.35f || m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Silenced))
        {
            skill = null;
            return false;
        }

        var enemies = DIContainer.Targeting.GetTargets(SkillTargetType.AllMovingEnemiesFront, m_unit, null);
        var targetCount = 0;

        var containsALivingEnemy = false;
        // On the last wave the enemy scan is skipped and both gates are forced open: 10 targets
        // and a living enemy.
        if (m_root.Registry.GetMonoBehaviour<EnemyFactory>().IsLastWave())
        {
            containsALivingEnemy = true;
            targetCount = 10;
        }
        else
        {
            for (var i = 0; i < enemies.Count; i++)
            {
                if (enemies[i].Stats.CurrentHealth > 0)
                {
                    containsALivingEnemy = true;
                }

                // Avoid excessive UR with covered and almost dead enemies
                if (enemies[i].Stats.CurrentHealth / enemies[i].Stats.MaxHealth >= 0.3f)
                {
                    if (enemies[i].Stats.IsBoss)
                    {
                        targetCount += 3;
                    }
                    else
                    {
                        targetCount++;
                    }
                }
            }
        }

        // The ultimate is checked before the timer, so the 3-second interval does not throttle it.
        if (containsALivingEnemy && m_unit.UltimateReady() && m_skills.TryGetValue(SkillSlot.Ultimate, out skill) && skill.IsSkillConditionFulfilled())
        {
            return true;
        }

        if (Time.time < m_skillTimer)
        {
            skill = null;
            return false;
        }

        // The timer advances before the skill checks, so a round where no skill fires still waits
        // the full interval.
        m_skillTimer = Time.time + m_skillTimerInterval;

        // Skill 1
        if (targetCount >= 2 && m_unit.GetHeroSkillCooldownState(SkillSlot.Combo) == 0 && m_unit.IsPreconditionFullfilled(SkillSlot.Combo) && m_skills.TryGetValue(SkillSlot.Combo, out skill) && skill.IsSkillConditionFulfilled())
        {
            return true;
        }

        // Skill 2
        if (targetCount >= 2 && m_unit.GetHeroSkillCooldownState(SkillSlot.Skill2) == 0 && m_unit.IsPreconditionFullfilled(SkillSlot.Skill2) && m_skills.TryGetValue(SkillSlot.Skill2, out skill) && skill.IsSkillConditionFulfilled())
        {
            return true;
        }

        // Skill 3
        if (targetCount >= 2 && m_unit.GetHeroSkillCooldownState(SkillSlot.Skill3) == 0 && m_unit.IsPreconditionFullfilled(SkillSlot.Skill3) && m_skills.TryGetValue(SkillSlot.Skill3, out skill) && skill.IsSkillConditionFulfilled())
        {
            return true;
        }

        skill = null;
        return false;
    }
}
