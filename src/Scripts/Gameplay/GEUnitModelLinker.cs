/*
 * Holds inspector-set references for a unit model's anchors, material changer and weapon.
 */
using UnityEngine;

public class GEUnitModelLinker : MonoBehaviour {
	public Transform Body;
	public Transform AboveHead;
	public Vector3 HealthbarOffset;
	public MaterialChanger MaterialChanger;
	public Transform WeaponSlot;
}
