/*
 * Forwards EventSystem pointer-down, pointer-up and drag callbacks on this object to public Action
 * fields that other code assigns. Each callback checks its field for null first, so an unassigned
 * action is simply skipped, and the PointerEventData is not passed on.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollRectDragHandler : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	/// <summary>
	/// Plain assignment replaces any earlier delegate; += keeps several listeners.
	/// </summary>
	public Action m_scrollRectBeginDragAction;

	public Action m_scrollRectEndDragAction;

	public Action m_scrollRectDragAction;

	public Action m_onPointerDownAction;

	public Action m_onPointerUpAction;

	public void OnDrag(PointerEventData eventData)
	{
		if (m_scrollRectDragAction != null)
		{
			m_scrollRectDragAction();
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (m_scrollRectBeginDragAction != null)
		{
			m_scrollRectBeginDragAction();
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (m_scrollRectEndDragAction != null)
		{
			m_scrollRectEndDragAction();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (m_onPointerDownAction != null)
		{
			m_onPointerDownAction();
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (m_onPointerUpAction != null)
		{
			m_onPointerUpAction();
		}
	}
}
