/*
 * Melee attack variant that only passes its unit to MeleeBaseAttack.
 */
using UnityEngine;
using SAC.Shared.Enums;

public class MeleeSpiderAttack : MeleeBaseAttack
{
   
        #region Constructors

	public MeleeSpiderAttack(GEUnit unit) : base(unit) {
		
	}

        #endregion
}
