/// <summary>
/// Behaves exactly as RangeBaseAttack; only the constructor is declared.
/// </summary>
public class RangeGrimmocSoldierAttack : RangeBaseAttack
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public RangeGrimmocSoldierAttack(GEUnit unit)
    : base(unit)
  {
  }
}
