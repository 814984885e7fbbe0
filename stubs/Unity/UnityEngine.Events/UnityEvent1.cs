// Stand-in for Unity's UnityEvent<T0> (UnityEngine.Events), written from what the game calls.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public UnityEvent()
		{
		}

		public void AddListener(UnityAction<T0> call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (Delegate listener in GetListeners())
			{
				((UnityAction<T0>)listener)(arg0);
			}
		}
	}
}
