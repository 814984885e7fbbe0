/*
 * Ranged attack that adds nothing to RangeBaseAttack beyond its constructor.
 */
using UnityEngine;

public class RangeShatterJackAttack : RangeBaseAttack
{
    public RangeShatterJackAttack(GEUnit unit) : base(unit)
    {
    }
}
