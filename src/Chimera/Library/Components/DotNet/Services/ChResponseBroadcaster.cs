using System;
using System.Collections.Generic;
using Chimera.Library.Components.DotNet.Interfaces;

namespace Chimera.Library.Components.DotNet.Services
{
	public class ChResponseBroadcaster
	{
		private readonly Dictionary<Type, List<object>> m_listeners = new Dictionary<Type, List<object>>();

		public void Register<TResponse>(IChResponseListener<TResponse> listener)
		{
			List<object> listeners;
			if (!m_listeners.TryGetValue(typeof(TResponse), out listeners))
			{
				listeners = new List<object>();
				m_listeners.Add(typeof(TResponse), listeners);
			}
			listeners.Add(listener);
		}

		public void Broadcast<TResponse>(object request, TResponse response, bool isTimeout, int httpResponseCode)
		{
			List<object> listeners;
			if (!m_listeners.TryGetValue(typeof(TResponse), out listeners))
			{
				return;
			}
			foreach (IChResponseListener<TResponse> listener in listeners.ToArray())
			{
				listener.OnResponse(request, response, isTimeout, httpResponseCode);
			}
		}
	}
}
