/*
 * Invokes the UnityEvent at a given index of an inspector list, logging a warning instead when the
 * index is out of range or the entry is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[AddComponentMenu("")]
[DisallowMultipleComponent]
public class AnimationEventControlScripts : AnimationEventBase
{
	[SerializeField]
	public List<UnityEvent> m_UnityEvents = new List<UnityEvent>();

	public void CallEvent(int index)
	{
		if (index >= 0 && index < this.m_UnityEvents.Count && this.m_UnityEvents[index] != null)
		{
			this.m_UnityEvents[index].Invoke();
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - CallEvent: UnityEvents[" + index + "] is missing!", base.gameObject);
		}
	}
}
