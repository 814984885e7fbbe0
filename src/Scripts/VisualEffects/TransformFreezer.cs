/*
 * Records the world rotation in Awake and, when m_freezeRotation is set, restores it every
 * LateUpdate, undoing any rotation applied earlier in the frame.
 */
using UnityEngine;

[RequireComponent(typeof(Transform))]
[DisallowMultipleComponent]
public class TransformFreezer : MonoBehaviour
{
    [SerializeField]
    private bool m_freezeRotation = false;

    private Quaternion m_originRotation;
	private Transform m_transform;

    private void Awake()
    {
		m_transform = transform;
        m_originRotation = m_transform.rotation;
    }

    private void LateUpdate()
    {
        if (m_freezeRotation)
        {
			m_transform.rotation = m_originRotation;
        }
    }
}
