using System;
using System.Collections;
using UnityEngine;

public class RotateBySwipe : MonoBehaviour
{
	[SerializeField]
	private int m_elementCount = 3;

	[SerializeField]
	private float m_minSwipeDistance = 50f;

	[SerializeField]
	private float m_rotationDuration = 0.5f;

	private CharacterSelectionUIScene m_selectionUiScene;
	private Action<int> m_selectionChangedCallback;
	private Quaternion m_baseRotation;
	private int m_currentIndex;
	private bool m_isRotating;
	private bool m_isPressed;
	private Vector3 m_pressPosition;

	public bool InteractionBlocked { get; set; }

	private float StepAngle
	{
		get { return 360f / m_elementCount; }
	}

	private void Awake()
	{
		m_baseRotation = transform.localRotation;
	}

	public void Initialize(CharacterSelectionUIScene selectionUiScene, Action<int> selectionChangedCallback, ClassSelection currentClass)
	{
		m_selectionUiScene = selectionUiScene;
		m_selectionChangedCallback = selectionChangedCallback;
		m_currentIndex = (int)currentClass;
		transform.localRotation = m_baseRotation * Quaternion.Euler(0f, m_currentIndex * StepAngle, 0f);
	}

	private void Update()
	{
		if (InteractionBlocked || m_isRotating || m_selectionUiScene == null || !m_selectionUiScene.gameObject.activeInHierarchy)
		{
			m_isPressed = false;
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			m_isPressed = true;
			m_pressPosition = Input.mousePosition;
		}
		else if (m_isPressed && Input.GetMouseButtonUp(0))
		{
			m_isPressed = false;
			float swipeDistance = Input.mousePosition.x - m_pressPosition.x;
			if (Mathf.Abs(swipeDistance) >= m_minSwipeDistance)
			{
				StartCoroutine(RotateTo((m_currentIndex + (swipeDistance > 0f ? 1 : m_elementCount - 1)) % m_elementCount));
			}
		}
	}

	private IEnumerator RotateTo(int newIndex)
	{
		m_isRotating = true;
		if (m_selectionChangedCallback != null)
		{
			m_selectionChangedCallback(-1);
		}

		Quaternion startRotation = transform.localRotation;
		Quaternion targetRotation = m_baseRotation * Quaternion.Euler(0f, newIndex * StepAngle, 0f);
		for (float time = 0f; time < m_rotationDuration; time += Time.deltaTime)
		{
			transform.localRotation = Quaternion.Slerp(startRotation, targetRotation, time / m_rotationDuration);
			yield return null;
		}

		transform.localRotation = targetRotation;
		m_currentIndex = newIndex;
		m_isRotating = false;

		if (m_selectionChangedCallback != null)
		{
			m_selectionChangedCallback(m_currentIndex);
		}
	}
}
