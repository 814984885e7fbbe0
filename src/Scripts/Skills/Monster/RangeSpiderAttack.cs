/*
 * Ranged attack variant that only passes its unit to RangeBaseAttack.
 */
using UnityEngine;
using SAC.Shared.Enums;

public class RangeSpiderAttack : RangeBaseAttack
{

		#region Constructors

		public RangeSpiderAttack(GEUnit unit) : base(unit) {
			
		}

		#endregion
}
