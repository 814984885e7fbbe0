// Stand-in for Unity's UnityEvent (UnityEngine.Events), written from what the game calls.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public UnityEvent()
		{
		}

		public void AddListener(UnityAction call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction call)
		{
			RemoveDelegate(call);
		}

		public void Invoke()
		{
			foreach (Delegate listener in GetListeners())
			{
				((UnityAction)listener)();
			}
		}
	}
}
