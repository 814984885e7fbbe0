/*
 * Leap skill whose only own setting is the 'RighteousLeap' trigger.
 */
using UnityEngine;

public class SkillHeroSeraphimRighteousLeap : LeapSkillBase
{
    public SkillHeroSeraphimRighteousLeap(GEUnit unit) : base(unit)
    {
        m_animatorTriggerName = "RighteousLeap";
    }
}
