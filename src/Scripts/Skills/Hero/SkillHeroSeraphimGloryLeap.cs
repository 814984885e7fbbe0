/*
 * Leap skill whose only own setting is the 'GloryLeap' trigger.
 */
using UnityEngine;

public class SkillHeroSeraphimGloryLeap : LeapSkillBase
{
    public SkillHeroSeraphimGloryLeap(GEUnit unit) : base(unit)
    {
        m_animatorTriggerName = "GloryLeap";
    }
}
