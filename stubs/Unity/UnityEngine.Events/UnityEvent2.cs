// Stand-in for Unity's UnityEvent<T0, T1> (UnityEngine.Events), written from what the game calls.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public UnityEvent()
		{
		}

		public void AddListener(UnityAction<T0, T1> call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0, T1> call)
		{
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate listener in GetListeners())
			{
				((UnityAction<T0, T1>)listener)(arg0, arg1);
			}
		}
	}
}
