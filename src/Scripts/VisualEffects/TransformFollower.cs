/*
 * Every LateUpdate, copies a target's position either onto a floor effect pinned at height 0.02
 * or, without one, onto this object. When m_maxFloorDistance is nonzero, the floor effect is
 * hidden while the height value exceeds it.
 */
using UnityEngine;

[RequireComponent(typeof(Transform))]
[DisallowMultipleComponent]
public class TransformFollower : MonoBehaviour
{
	[SerializeField]
	private GameObject m_floorEffect;
    [SerializeField]
    private Transform m_target;
    [SerializeField]
    private float m_maxFloorDistance;

    private float m_startYOffset;

    private void Awake()
    {
        if (m_target != null && m_floorEffect != null)
        {
            // Measured once, so later movement of the floor effect does not change the offset.
            m_startYOffset = m_target.position.y - m_floorEffect.transform.position.y;
        }
    }

    private void LateUpdate()
    {
        if (m_target == null)
        {
            return;
        }
        var newPos = m_target.position;
        if (m_floorEffect != null)
        {
            // E.g. target at y 1 and floor at y 0 give an offset of 1; the target later at y 3
            // gives 2.
            var diffY = Mathf.Abs(m_target.position.y - m_startYOffset);
            // Zero disables the hide and show logic, so the floor effect stays as it is.
            if (m_maxFloorDistance != 0f)
            {
                if (diffY > m_maxFloorDistance && m_floorEffect.activeSelf)
                {
                    m_floorEffect.SetActive (false);
                }
                else if (diffY <= m_maxFloorDistance && !m_floorEffect.activeSelf)
                {
                    m_floorEffect.SetActive (true);
                }
            }
            // Keeps the floor effect flat just above y 0 while it follows the target horizontally.
            newPos.y = 0.02f;
            m_floorEffect.transform.position = newPos;
        }
        else
        {
            transform.position = newPos;
        }
    }
}
