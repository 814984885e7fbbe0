/*
 * Draws a flat square at the unit's position in the Scene view, colored by the unit's current
 * state. The GEUnit component on the same object is looked up once and then cached.
 */
using UnityEngine;

public class UnitStateGizmos : MonoBehaviour
{
    private GEUnit m_attachedUnit;

    private void OnDrawGizmos()
    {
        // Looks the component up only while none is cached, so the lookup does not repeat every
        // gizmo pass once a unit is found.
        if (m_attachedUnit == null)
        {
            m_attachedUnit = GetComponent<GEUnit>();
        }

        // Objects without a GEUnit draw nothing.
        if (m_attachedUnit == null)
        {
            return;
        }

        switch (m_attachedUnit.Stats.State)
        {
            case UnitState.None:
                Gizmos.color = Color.black;
                break;
            case UnitState.Idle:
                Gizmos.color = Color.white;
                break;
            case UnitState.MoveForward:
                Gizmos.color = Color.green;
                break;
            case UnitState.MoveBackward:
                Gizmos.color = Color.gray;
                break;
            case UnitState.MeleeAttack:
                Gizmos.color = Color.red;
                break;
            case UnitState.RangeAttack:
                Gizmos.color = Color.blue;
                break;
            case UnitState.UseSkill:
                Gizmos.color = Color.yellow;
                break;
            case UnitState.ChangeLane:
                Gizmos.color = Color.cyan;
                break;
            // An unlisted state leaves Gizmos.color at whatever it was last set to.
            default:
                break;
        }

        // The cube is 1 by 1 units wide and 0.1 high, so it reads as a flat tile under the unit.
        Gizmos.DrawCube(transform.position, new Vector3(1, 0.1f, 1));
    }
}
