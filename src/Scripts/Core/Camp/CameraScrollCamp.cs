using UnityEngine;

public class CameraScrollCamp : MonoBehaviour
{
	[SerializeField]
	private float m_dragThreshold = 10f;

	[SerializeField]
	private float m_scrollSpeed = 0.01f;

	[SerializeField]
	private float m_minX = -10f;

	[SerializeField]
	private float m_maxX = 10f;

	private bool m_isPressed;
	private Vector3 m_pressPosition;
	private Vector3 m_lastPointerPosition;

	public bool BlockedDrag { get; set; }

	public bool IsDragging { get; private set; }

	private void Update()
	{
		if (BlockedDrag)
		{
			m_isPressed = false;
			IsDragging = false;
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			m_isPressed = true;
			m_pressPosition = m_lastPointerPosition = Input.mousePosition;
		}

		if (m_isPressed && Input.GetMouseButton(0))
		{
			Vector3 pointerPosition = Input.mousePosition;
			if (!IsDragging && Mathf.Abs(pointerPosition.x - m_pressPosition.x) >= m_dragThreshold)
			{
				IsDragging = true;
			}

			if (IsDragging)
			{
				Vector3 position = transform.localPosition;
				position.x = Mathf.Clamp(position.x - (pointerPosition.x - m_lastPointerPosition.x) * m_scrollSpeed, m_minX, m_maxX);
				transform.localPosition = position;
			}

			m_lastPointerPosition = pointerPosition;
		}
		else
		{
			m_isPressed = false;
			IsDragging = false;
		}
	}
}
