// Stand-in for Unity's UnityEventBase (UnityEngine.Events), written from what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		private readonly List<Delegate> m_listeners = new List<Delegate>();

		protected void AddDelegate(Delegate listener)
		{
			if (listener != null)
			{
				m_listeners.Add(listener);
			}
		}

		protected void RemoveDelegate(Delegate listener)
		{
			m_listeners.Remove(listener);
		}

		protected Delegate[] GetListeners()
		{
			return m_listeners.ToArray();
		}

		internal void CopyListenersTo(UnityEventBase copy, Dictionary<object, object> map)
		{
			foreach (Delegate listener in m_listeners)
			{
				object target;
				if (listener.Target != null && map.TryGetValue(listener.Target, out target))
				{
					copy.m_listeners.Add(Delegate.CreateDelegate(listener.GetType(), target, listener.Method));
				}
			}
		}

		public void RemoveAllListeners()
		{
			m_listeners.Clear();
		}
	}
}
