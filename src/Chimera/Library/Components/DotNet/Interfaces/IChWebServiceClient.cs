using System;
using System.Collections.Generic;
using Chimera.Library.Components.DotNet.Services;

namespace Chimera.Library.Components.DotNet.Interfaces
{
	public interface IChWebServiceClient
	{
		ChResponseBroadcaster ResponseBroadcaster { get; }

		void SetPreSendHook(Action<IChWebRequest> preSendHook);

		void RegisterResponseTypeAndService<TRequest, TResponse>(string endpoint, HttpMethods httpMethod);

		void Enqueue(string baseUrl, Dictionary<string, string> headers, int priority, bool persist, object request);
	}
}
