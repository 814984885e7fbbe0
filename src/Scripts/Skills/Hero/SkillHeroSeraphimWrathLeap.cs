/*
 * Leap skill whose only own setting is the 'WrathLeap' trigger.
 */
using UnityEngine;

public class SkillHeroSeraphimWrathLeap : LeapSkillBase
{
    public SkillHeroSeraphimWrathLeap(GEUnit unit) : base(unit)
    {
        m_animatorTriggerName = "WrathLeap";
    }
}
