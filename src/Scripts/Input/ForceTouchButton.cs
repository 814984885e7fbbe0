/*
 * Adds pressure-sensitive input to an animated button. While a finger is held down, Update polls
 * the native touch force. Below the threshold, the force ratio grows a glow image toward full
 * alpha. Once the ratio reaches the threshold, OnForceTouch fires once per press and the normal
 * click is withdrawn. Force handling needs it to be allowed, supported by the device and the
 * button to be interactable; otherwise the OnClickAction setter registers OnClick directly.
 * OnPointerDown arms the state, HandleForceTouch consumes it, and OnPointerUp resets it and
 * reports zero progress.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ForceTouchButton : AnimatedButton
{
	[SerializeField]
	[Range(0f, 1f)]
	private float m_forceThreshold;

	[SerializeField]
	private bool m_allowForceTouch;

	[SerializeField]
	private Image m_glowImage;

	[SerializeField]
	private GameObject m_ForceTouchSound;

	[SerializeField]
	private ForceTouchEvent m_onForceTouch;

	[SerializeField]
	private ForceTouchChangeEvent m_onForceTouchChange;

	private UnityEngine.Events.UnityAction m_onClickAction;

	private int m_fingerId;

	private bool m_isPointerDown;

	private bool m_hasPerformedForceTouch;

	private bool m_supportsForceTouch;

	private Color m_glowAlphaOff;

	private Color m_glowAlphaOn;

	public ForceTouchEvent OnForceTouch
	{
		get
		{
			return m_onForceTouch;
		}
	}

	public ForceTouchChangeEvent OnForceTouchChange
	{
		get
		{
			return m_onForceTouchChange;
		}
	}

	public UnityEngine.Events.UnityAction OnClickAction
	{
		get
		{
			return m_onClickAction;
		}
		set
		{
			m_onClickAction = value;
			// m_supportsForceTouch is only filled in OnEnable, so before that it reads false and
			// OnClick is registered here. Removing before adding keeps OnClick from being
			// registered twice.
			if (!m_supportsForceTouch || !m_allowForceTouch)
			{
				onClick.RemoveListener(OnClick);
				onClick.AddListener(OnClick);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_glowAlphaOff = new Color(m_glowImage.color.r, m_glowImage.color.g, m_glowImage.color.b, 0f);
		m_glowAlphaOn = new Color(m_glowImage.color.r, m_glowImage.color.g, m_glowImage.color.b, 1f);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (m_root.Registry.GetMonoBehaviour<TutorialController>().IsTutorialActive)
		{
			// A running tutorial turns force touch off for this instance, and nothing in this
			// class turns it back on.
			m_allowForceTouch = false;
		}
		m_supportsForceTouch = ForceTouchPlugin.SupportsForceTouch();
	}

	private void Update()
	{
		if (m_isPointerDown && !m_hasPerformedForceTouch && m_supportsForceTouch)
		{
			HandleForceTouch();
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		if (m_allowForceTouch && IsInteractable() && m_supportsForceTouch)
		{
			m_isPointerDown = true;
			m_fingerId = eventData.pointerId;
			// OnClick is re-registered on each press because a completed force touch removes it;
			// removing it first prevents a duplicate.
			onClick.RemoveListener(OnClick);
			onClick.AddListener(OnClick);
			m_glowImage.color = m_glowAlphaOff;
		}
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		if (m_allowForceTouch && IsInteractable() && m_supportsForceTouch)
		{
			m_isPointerDown = false;
			m_hasPerformedForceTouch = false;
			m_glowImage.color = m_glowAlphaOff;
			m_onForceTouchChange.Invoke(0f);
		}
	}

	private void HandleForceTouch()
	{
		NativeTouchExtraData touchData = ForceTouchPlugin.GetTouchExtraData(m_fingerId);
		float forceRatio = touchData.force / touchData.maxforce;
		if (forceRatio >= m_forceThreshold)
		{
			m_onForceTouch.Invoke();
			onClick.RemoveListener(OnClick);
			if (m_ForceTouchSound != null)
			{
				m_audioPlayer.PlayFromAsset(m_ForceTouchSound.name);
			}
			m_hasPerformedForceTouch = true;
			m_glowImage.color = m_glowAlphaOff;
		}
		else if (m_glowImage != null)
		{
			// Progress is the ratio scaled to the threshold. With a threshold of 0.5 and force at
			// 0.2 of max, the glow lerp and the change event both get 0.4.
			m_glowImage.color = Color.Lerp(m_glowAlphaOff, m_glowAlphaOn, forceRatio / m_forceThreshold);
			m_onForceTouchChange.Invoke(forceRatio / m_forceThreshold);
		}
	}

	private void OnClick()
	{
		m_onClickAction();
		m_audioPlayer.PlayFromAsset(m_submitSound.name);
	}

	[Serializable]
	public class ForceTouchEvent : UnityEngine.Events.UnityEvent
	{
	}

	[Serializable]
	public class ForceTouchChangeEvent : UnityEngine.Events.UnityEvent<float>
	{
	}
}
