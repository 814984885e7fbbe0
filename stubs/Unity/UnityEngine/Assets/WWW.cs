// Stand-in for Unity's WWW (UnityEngine), written from what the game calls: a real HTTP GET (or file read) that a coroutine can wait for; a bundle version already in Caching is read from there.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_client = new HttpClient();
		private readonly Task<byte[]> m_download;
		private AssetBundle m_assetBundle;

		public WWW(string url)
		{
			this.url = url;
			m_download = Download(url);
		}

		private WWW(string url, byte[] cached)
		{
			this.url = url;
			m_download = Task.FromResult(cached);
		}

		public string url { get; private set; }

		public bool isDone { get { return m_download.IsCompleted; } }

		public float progress { get { return isDone ? 1f : 0f; } }

		public override bool keepWaiting { get { return !isDone; } }

		public string error
		{
			get { return isDone && m_download.IsFaulted ? m_download.Exception.GetBaseException().Message : null; }
		}

		public byte[] bytes
		{
			get { return isDone && m_download.Status == TaskStatus.RanToCompletion ? m_download.Result : new byte[0]; }
		}

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				Texture2D result = new Texture2D(2, 2);
				result.LoadImage(bytes);
				return result;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (m_assetBundle == null && isDone && error == null)
				{
					m_assetBundle = AssetBundle.LoadFromMemory(bytes);
				}
				return m_assetBundle;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			byte[] cached = Caching.Get(url, version);
			if (cached != null)
			{
				return new WWW(url, cached);
			}
			WWW www = new WWW(url);
			www.m_download.ContinueWith(t => Caching.Add(url, version, t.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
			return www;
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public void Dispose()
		{
		}

		private static async Task<byte[]> Download(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
			{
				string path = uri != null && uri.IsFile ? uri.LocalPath : url;
				return await File.ReadAllBytesAsync(path).ConfigureAwait(false);
			}
			using (HttpResponseMessage response = await s_client.GetAsync(uri).ConfigureAwait(false))
			{
				if (!response.IsSuccessStatusCode)
				{
					throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
				}
				return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			}
		}
	}
}
