using UnityEngine;

/// <summary>
/// An implementation of the Magic ranged attack for hero units.
/// This attack works exactly the same as the RangedBaseAttack implementation.
/// The base class is only specified to enable class-based switching between these implementations.
/// </summary>
public class RangeBaseAttackMagic : RangeBaseAttack
{
    /// <summary>
    /// SkillGenerator creates skills through Activator with one GEUnit argument, so this
    /// constructor must exist.
    /// </summary>
    public RangeBaseAttackMagic(GEUnit unit)
        : base(unit)
    {
    }
}
