using UnityEngine;

/// <summary>
/// Sipler melee skill which simulates a melee attack animation and applies damage after some time.
/// </summary>
public class MeleeBaseAttackMagic : MeleeBaseAttack
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public MeleeBaseAttackMagic(GEUnit unit)
    : base(unit)
  {

  }
}
