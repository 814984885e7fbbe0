/*
 * Melee attack variant that only passes its unit to MeleeBaseAttack.
 */
using UnityEngine;
using SAC.Shared.Enums;

public class MeleeTalicusAttack : MeleeBaseAttack 
{
	#region Constructors

	public MeleeTalicusAttack(GEUnit unit) : base(unit) {
	}

	#endregion
}
