// Game server stand-in: not the real server, a plain loopback program that answers every endpoint SacWebClient registers
// and serves the asset list and asset files, from one in-memory account seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Security;

namespace GameServerStub
{
	public class GameServer
	{
		public const int DefaultPort = 5080;
		public const string AssetsPath = "assets";
		public const int AssetVersion = 1;

		private static readonly HashSet<string> s_openEndpoints = new HashSet<string> { "ping", "maintenance", "account", "assets/list" };

		private readonly HttpListener m_listener = new HttpListener();
		private readonly Dictionary<string, DownloadableAssetInfo> m_assets = new Dictionary<string, DownloadableAssetInfo>();
		private readonly Dictionary<string, byte[]> m_assetFiles = new Dictionary<string, byte[]>();
		private readonly Endpoints m_endpoints;
		private readonly string m_dataDir;
		private readonly Task m_loop;

		private GameServer(int port, string dataDir, string seedFile)
		{
			Port = port;
			m_dataDir = dataDir;
			Balancing balancing = new Balancing(Path.Combine(dataDir, "Balancing"));
			Seed seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedFile));
			Catalog.Fill(seed, balancing);
			State = new AccountState(seed, balancing);
			AddAsset(typeof(SerializedBalancingDataContainer).Name + ".bytes", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SerializedBalancingDataContainer { AllBalancingData = balancing.AllBalancingData })));
			foreach (string file in Directory.Exists(Path.Combine(dataDir, "Loca")) ? Directory.GetFiles(Path.Combine(dataDir, "Loca"), "*.json").OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
			{
				AddAsset(Path.GetFileNameWithoutExtension(file) + ".bytes", File.ReadAllBytes(file));
			}
			foreach (string file in Directory.Exists(Path.Combine(dataDir, "AssetBundles")) ? Directory.GetFiles(Path.Combine(dataDir, "AssetBundles")).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
			{
				AddAsset(Path.GetFileName(file), File.ReadAllBytes(file));
			}
			m_endpoints = new Endpoints(State, ListAssets);
			m_listener.Prefixes.Add(BaseUrl);
			m_listener.Start();
			m_loop = Task.Run(Listen);
		}

		public int Port { get; private set; }

		public string BaseUrl
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		public AccountState State { get; private set; }

		public int AssetDownloads { get; private set; }

		public static GameServer Start(int port)
		{
			return Start(port, FindDataDir(), Path.Combine(AppContext.BaseDirectory, "seed.json"));
		}

		public static GameServer Start(int port, string dataDir, string seedFile)
		{
			return new GameServer(port, dataDir, seedFile);
		}

		public static int PortFromSetting()
		{
			int port;
			return int.TryParse(Environment.GetEnvironmentVariable("SAC_SERVER_PORT"), out port) ? port : DefaultPort;
		}

		public static string FindDataDir()
		{
			string setting = Environment.GetEnvironmentVariable("SAC_DATA_DIR");
			if (!string.IsNullOrEmpty(setting))
			{
				return setting;
			}
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "src", "Data");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Data");
		}

		public static void Main(string[] args)
		{
			GameServer server = Start(PortFromSetting());
			ManualResetEventSlim stopped = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stopped.Set();
			};
			Console.WriteLine("Game server stand-in listening on " + server.BaseUrl + ", assets from " + server.m_dataDir + "; Ctrl+C stops it.");
			stopped.Wait();
			server.Stop();
		}

		public void Stop()
		{
			m_listener.Close();
			m_loop.Wait(TimeSpan.FromSeconds(5));
		}

		private async Task Listen()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await m_listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception) when (!m_listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					continue;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Game server stand-in: " + e);
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.Trim('/');
			if (path.StartsWith(AssetsPath + "/") && path != "assets/list")
			{
				ServeAsset(context, path.Substring(AssetsPath.Length + 1));
				return;
			}
			if (!m_endpoints.Has(path))
			{
				context.Response.StatusCode = 404;
				return;
			}
			string body = ReadBody(context.Request);
			BaseResponseDTO response;
			try
			{
				BaseRequestDTO request = m_endpoints.Read(path, body);
				if (!s_openEndpoints.Contains(path))
				{
					CheckSession(request, context.Request, body);
				}
				response = m_endpoints.Answer(path, request);
			}
			catch (GameServerException e)
			{
				Console.Error.WriteLine("Game server stand-in: " + path + ": " + e.Result + ": " + e.Message);
				response = new BaseResponseDTO { Result = e.Result, ErrorLocaIdent = e.LocaIdent };
			}
			catch (InvalidDataException e)
			{
				Console.Error.WriteLine("Game server stand-in: " + path + ": " + e.Message);
				response = new BaseResponseDTO { Result = RESTResultEnum.GeneralServerError, ErrorLocaIdent = AccountState.ErrorLocaIdent };
			}
			catch (JsonException e)
			{
				Console.Error.WriteLine("Game server stand-in: " + path + ": unreadable request: " + e.Message);
				response = new BaseResponseDTO { Result = RESTResultEnum.GeneralServerError, ErrorLocaIdent = AccountState.ErrorLocaIdent };
			}
			response.Timestamp = AccountState.Now;
			Write(context.Response, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response)));
		}

		private void CheckSession(BaseRequestDTO request, HttpListenerRequest http, string body)
		{
			if (string.IsNullOrEmpty(request.UserToken) || request.UserToken != State.Data.Account.Usertoken)
			{
				throw new GameServerException(RESTResultEnum.InternalError, "unknown or expired user token");
			}
			string apiVersion = http.Headers["X-Api-Version"] ?? string.Empty;
			string canonical = string.Join("\n", http.HttpMethod, "http://localhost/", apiVersion, string.Empty, body, request.UserToken);
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Keys.Secret)))
			{
				if (http.Headers["X-Signature"] != Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical))))
				{
					throw new GameServerException(RESTResultEnum.SignatureError, "missing or wrong signature");
				}
			}
			string accountId = request.GetType().GetProperty("AccountId") != null ? (string)request.GetType().GetProperty("AccountId").GetValue(request) : null;
			if (!string.IsNullOrEmpty(accountId) && accountId != State.Data.Account.AccountId)
			{
				throw AccountState.Wrong("unknown account '" + accountId + "'");
			}
		}

		private static string ReadBody(HttpListenerRequest request)
		{
			Stream input = request.InputStream;
			if (request.Headers["Content-Encoding"] == "gzip")
			{
				input = new GZipStream(input, CompressionMode.Decompress);
			}
			using (StreamReader reader = new StreamReader(input, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		private void AddAsset(string name, byte[] data)
		{
			string versionizedName = Path.GetFileNameWithoutExtension(name) + "_" + AssetVersion + Path.GetExtension(name);
			m_assets[name] = new DownloadableAssetInfo { VersionizedFileName = versionizedName, VersionNumber = AssetVersion, Crc32 = 0 };
			m_assetFiles[versionizedName] = data;
		}

		private AssetInfoResponseDTO ListAssets()
		{
			return new AssetInfoResponseDTO
			{
				AssetFilesMap = new Dictionary<string, DownloadableAssetInfo>(m_assets),
				AccumulatedSize = m_assetFiles.Values.Sum(f => (long)f.Length)
			};
		}

		private void ServeAsset(HttpListenerContext context, string name)
		{
			byte[] data;
			if (!m_assetFiles.TryGetValue(Uri.UnescapeDataString(name), out data))
			{
				context.Response.StatusCode = 404;
				return;
			}
			AssetDownloads++;
			Write(context.Response, "application/octet-stream", data);
		}

		private static void Write(HttpListenerResponse response, string contentType, byte[] data)
		{
			response.ContentType = contentType;
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
		}
	}
}
