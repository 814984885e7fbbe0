/*
 * Enemy NPC AI that drops its melee base attack after start-up. It picks skills by fixed slot
 * order, checking at most once per short interval.
 */
using SAC.Shared.Enums;
using UnityEngine;

public class AIEnemy : AINpc
{
    /// <summary>
    /// Static, so every enemy shares the interval, while each keeps its own timer. 0.025s allows
    /// about 40 checks per second.
    /// </summary>
    private static float m_skillInterval = 0.025f;
    public Transform MovemetTarget;
    private float m_skillTimer;

    protected override void Start()
    {
        base.Start();
        this.m_meleeBaseAttack = null;
    }

    protected override bool IsSkillPossible(out BaseSkill skill)
    {
        skill = null;
        
        if (Time.time < m_skillTimer)
        {
            return false;
        }

        // The timer advances before the silence check, so a silenced enemy also waits a full
        // interval before checking again.
        m_skillTimer = Time.time + m_skillInterval;


        if (this.m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Silenced))
        {
            return false;
        }


        // Skill 1
       if (this.m_skills.TryGetValue(SkillSlot.Skill1, out skill) && skill is BaseMobSkill && (skill as BaseMobSkill).IsSkillReady() && skill.IsSkillConditionFulfilled())
        {           
            return true;
        }

        // Skill 2
        if (this.m_skills.TryGetValue(SkillSlot.Skill2, out skill) && skill is BaseMobSkill && (skill as BaseMobSkill).IsSkillReady() && skill.IsSkillConditionFulfilled())
        {
            return true;
        }

        // Skill 3
        if (this.m_skills.TryGetValue(SkillSlot.Skill3, out skill) && skill is BaseMobSkill && (skill as BaseMobSkill).IsSkillReady() && skill.IsSkillConditionFulfilled())
        {
            return true;
        }

        return false;
    }
}
