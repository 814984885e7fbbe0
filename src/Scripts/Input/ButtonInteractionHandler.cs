/*
 * Drives a UI Animator from pointer, selection and submit events by setting four bool parameters:
 * Highlight, Press, Active and Disable. Events change Highlight and Press only while the handler
 * is interactable, and a submit pulses Press for a single frame through a coroutine. Awake caches
 * the Selectable on the same GameObject, if any, and the Animator. Start then pushes the
 * serialized state through the m_IsActive and m_IsInteractable setters, so the Animator and
 * Selectable match it from the first frame. When the Selectable is a Toggle, Active follows its
 * isOn value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class ButtonInteractionHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
{
	/// <summary>
	/// Setting this copies the value onto the Selectable when one exists, and sets the Animator's
	/// Disable bool to the inverse.
	/// </summary>
	public bool m_IsInteractable
	{
		get
		{
			return m_interactable;
		}
		set
		{
			m_interactable = value;
			if (m_selectable != null)
			{
				m_selectable.interactable = value;
			}
			SetBoolDisable(value);
		}
	}

	public bool m_IsActive
	{
		get
		{
			return m_active;
		}
		set
		{
			m_active = value;
			SetBoolActive(value);
		}
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		if (m_interactable)
		{
			m_animator.SetBool(BoolHighlight, true);
		}
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		if (m_interactable)
		{
			m_animator.SetBool(BoolHighlight, false);
		}
	}

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		if (m_interactable)
		{
			m_animator.SetBool(BoolPress, true);
		}
	}

	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		if (m_interactable)
		{
			m_animator.SetBool(BoolPress, false);
		}
	}

	void ISelectHandler.OnSelect(BaseEventData eventData)
	{
		if (m_interactable)
		{
			m_animator.SetBool(BoolHighlight, true);
		}
	}

	void IDeselectHandler.OnDeselect(BaseEventData eventData)
	{
		if (m_interactable)
		{
			m_animator.SetBool(BoolHighlight, false);
		}
	}

	void ISubmitHandler.OnSubmit(BaseEventData eventData)
	{
		if (m_interactable)
		{
			m_animator.SetBool(BoolPress, true);
			StartCoroutine(OnSubmitFinished());
		}
	}

	private void Awake()
	{
		m_root = Root.Instance;
		m_selectable = GetComponent<Selectable>();
		m_animator = GetComponent<Animator>();
	}

	private void Start()
	{
		// A Toggle's isOn takes precedence over the serialized m_active, and the listener keeps
		// Active in step with later toggles.
		if (m_selectable is Toggle)
		{
			(m_selectable as Toggle).onValueChanged.AddListener(OnToggleValueChanged);
			m_IsActive = (m_selectable as Toggle).isOn;
		}
		else
		{
			m_IsActive = m_active;
		}
		m_IsInteractable = m_interactable;
	}

	private void OnToggleValueChanged(bool isOn)
	{
		m_IsActive = isOn;
	}

	private System.Collections.IEnumerator OnSubmitFinished()
	{
		// Waits one frame before releasing Press, so a submit shows the pressed state for exactly
		// one frame.
		yield return null;
		m_animator.SetBool(BoolPress, false);
		yield break;
	}

	private void SetBoolActive(bool active)
	{
		m_animator.SetBool(BoolActive, active);
	}

	private void SetBoolDisable(bool interactable)
	{
		m_animator.SetBool(BoolDisable, !interactable);
	}

	private const string BoolHighlight = "Highlight";

	private const string BoolPress = "Press";

	private const string BoolActive = "Active";

	private const string BoolDisable = "Disable";

	[SerializeField]
	private bool m_interactable = true;

	[SerializeField]
	private string m_soundOnRelease;

	[SerializeField]
	private bool m_active;

	private Selectable m_selectable;

	private Animator m_animator;

	private Root m_root;
}
