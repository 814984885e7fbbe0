using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Chimera.Library.Components.DotNet.Interfaces;
using Newtonsoft.Json;
using SAC.Shared.DTO;
using UnityEngine;
using ILogger = Chimera.Library.Components.Interfaces.ILogger;

namespace Chimera.Library.Components.DotNet.Services
{
	public class ChWebServiceClient : IChWebServiceClient
	{
		private const int TimeoutSeconds = 20;

		private static readonly HttpClient s_httpClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate })
		{
			Timeout = Timeout.InfiniteTimeSpan
		};

		private readonly string m_baseUrl;
		private readonly ILogger m_logger;
		private readonly Dictionary<Type, ChWebRequest> m_services = new Dictionary<Type, ChWebRequest>();
		private readonly List<ChWebRequest> m_pending = new List<ChWebRequest>();
		private readonly ConcurrentQueue<Action> m_finished = new ConcurrentQueue<Action>();
		private Action<IChWebRequest> m_preSendHook;
		private ChWebRequest m_running;
		private ChWebServiceClientRunner m_runner;

		public ChWebServiceClient(string baseUrl, ILogger logger)
		{
			m_baseUrl = baseUrl;
			m_logger = logger;
			ResponseBroadcaster = new ChResponseBroadcaster();
		}

		public ChResponseBroadcaster ResponseBroadcaster { get; private set; }

		public void SetPreSendHook(Action<IChWebRequest> preSendHook)
		{
			m_preSendHook = preSendHook;
		}

		public void RegisterResponseTypeAndService<TRequest, TResponse>(string endpoint, HttpMethods httpMethod)
		{
			m_services[typeof(TRequest)] = new ChWebRequest
			{
				Url = endpoint,
				HttpMethod = httpMethod,
				ResponseType = typeof(TResponse),
				Deliver = (request, response, isTimeout, httpResponseCode) => ResponseBroadcaster.Broadcast(request, (TResponse)response, isTimeout, httpResponseCode)
			};
		}

		public void Enqueue(string baseUrl, Dictionary<string, string> headers, int priority, bool persist, object request)
		{
			ChWebRequest service;
			if (request == null || !m_services.TryGetValue(request.GetType(), out service))
			{
				m_logger.ErrorFormat("No service registered for request '{0}'", request != null ? request.GetType().Name : "null");
				return;
			}
			m_pending.Add(new ChWebRequest
			{
				Url = (string.IsNullOrEmpty(baseUrl) ? m_baseUrl : baseUrl).TrimEnd('/') + "/" + service.Url,
				HttpMethod = service.HttpMethod,
				Headers = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>(),
				PostData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)),
				Priority = priority,
				RequestDto = request,
				ResponseType = service.ResponseType,
				Deliver = service.Deliver
			});
			if (m_runner == null)
			{
				GameObject runnerObject = new GameObject("ChWebServiceClient");
				UnityEngine.Object.DontDestroyOnLoad(runnerObject);
				m_runner = runnerObject.AddComponent<ChWebServiceClientRunner>();
				m_runner.Client = this;
			}
			SendNext();
		}

		internal void DeliverFinishedRequests()
		{
			Action finished;
			while (m_finished.TryDequeue(out finished))
			{
				finished();
			}
		}

		private void SendNext()
		{
			if (m_running != null || m_pending.Count == 0)
			{
				return;
			}
			ChWebRequest next = m_pending[0];
			foreach (ChWebRequest pending in m_pending)
			{
				if (pending.Priority > next.Priority)
				{
					next = pending;
				}
			}
			m_pending.Remove(next);
			m_running = next;
			if (m_preSendHook != null)
			{
				m_preSendHook(next);
			}
			if (Root.Instance.m_TestServerError)
			{
				BaseResponseDTO testError = (BaseResponseDTO)Activator.CreateInstance(next.ResponseType);
				testError.Result = Root.Instance.m_ErrorToTest;
				m_finished.Enqueue(() => Finish(next, testError, false, 200, null));
				return;
			}
			Task.Run(() => Send(next));
		}

		private async Task Send(ChWebRequest request)
		{
			object response = null;
			bool isTimeout = false;
			int httpResponseCode = 0;
			string error = null;
			try
			{
				using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(TimeoutSeconds)))
				using (HttpResponseMessage message = await s_httpClient.SendAsync(CreateMessage(request), timeout.Token).ConfigureAwait(false))
				{
					httpResponseCode = (int)message.StatusCode;
					string body = await message.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
					response = JsonConvert.DeserializeObject(body, request.ResponseType);
				}
			}
			catch (OperationCanceledException)
			{
				isTimeout = true;
				error = "no answer within " + TimeoutSeconds + " s";
			}
			catch (JsonException e)
			{
				error = e.Message;
			}
			catch (Exception e)
			{
				isTimeout = true;
				error = e.Message;
			}
			m_finished.Enqueue(() => Finish(request, response, isTimeout, httpResponseCode, error));
		}

		private void Finish(ChWebRequest request, object response, bool isTimeout, int httpResponseCode, string error)
		{
			m_running = null;
			try
			{
				if (error != null)
				{
					m_logger.ErrorFormat("{0} {1} failed: {2}", request.HttpMethod, request.Url, error);
				}
				request.Deliver(request.RequestDto, response, isTimeout, httpResponseCode);
			}
			finally
			{
				SendNext();
			}
		}

		private static HttpRequestMessage CreateMessage(ChWebRequest request)
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.HttpMethod.ToString()), request.Url);
			string contentEncoding;
			byte[] body = request.Headers.TryGetValue("Content-Encoding", out contentEncoding) && contentEncoding == "gzip" ? Compress(request.PostData) : request.PostData;
			message.Content = new ByteArrayContent(body);
			message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			foreach (KeyValuePair<string, string> header in request.Headers)
			{
				if (!string.IsNullOrEmpty(header.Value) && !message.Headers.TryAddWithoutValidation(header.Key, header.Value))
				{
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return message;
		}

		private static byte[] Compress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
				{
					gzip.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}
	}
}
