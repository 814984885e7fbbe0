using System;

namespace Assets.Scripts.Infrastructure
{
	public partial class SacWebClient
	{
		private partial class GenericResponseListener<TRequest, TResponse>
		{
			public void OnResponse(object request, TResponse response, bool isTimeout, int httpResponseCode)
			{
				Action<object> responseCallback = delegate { };
				if (m_requests.Count > 0 && ReferenceEquals(m_requests.Peek(), request))
				{
					m_requests.Dequeue();
					responseCallback = m_responseCallbacks.Dequeue();
				}
				else
				{
					m_logger.WarnFormat("No callback waits for the response to '{0}'", typeof(TRequest).Name);
				}
				m_onResponse((TRequest)request, response, isTimeout, httpResponseCode, responseCallback);
			}
		}
	}
}
