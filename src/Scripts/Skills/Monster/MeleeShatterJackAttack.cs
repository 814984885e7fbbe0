using UnityEngine;

/// <summary>
/// An implementation of the ShatterJack's melee attack.
/// </summary>
public class MeleeShatterJackAttack : MeleeBaseAttack
{
    /// <summary>
    /// SkillGenerator constructs skills with a single GEUnit argument, so this constructor is
    /// required.
    /// </summary>
    public MeleeShatterJackAttack(GEUnit unit) : base(unit)
    {
    }
}
