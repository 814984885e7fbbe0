/*
 * Pins this RectTransform's world position to the assigned mask RectTransform in LateUpdate, after
 * the frame's Update calls have run, so it follows the mask every frame.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public class LockUIPosition : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_parentMaskRectTransform;

	private RectTransform m_rectTransform;

	private Vector3 m_currentPosition;

	private void Awake()
	{
		m_rectTransform = base.transform as RectTransform;
	}

	private void LateUpdate()
	{
		if (m_rectTransform.position != m_parentMaskRectTransform.position)
		{
			m_rectTransform.position = m_parentMaskRectTransform.position;
		}
	}
}
