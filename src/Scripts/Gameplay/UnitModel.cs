/*
 * Component holding a unit name id and a removal delay after dying.
 */
using UnityEngine;

public class UnitModel : MonoBehaviour {

	public string UnitNameId;
	public float RemoveTimeAfterDie;
}
