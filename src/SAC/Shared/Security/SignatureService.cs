using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Chimera.Library.Components.Interfaces;

namespace SAC.Shared.Security
{
	public class SignatureService
	{
		public const string SignatureHeader = "X-Signature";
		public const string ApiVersionHeader = "X-Api-Version";

		private readonly ILogger m_logger;

		public SignatureService(ILogger logger)
		{
			m_logger = logger;
		}

		public void AddSignature(Uri baseUri, string httpMethod, string path, string apiVersion, Dictionary<string, string> headers,
			Dictionary<string, string> queryParameters, string body, string userToken, string secret)
		{
			string query = string.Join("&", queryParameters.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
			string canonical = string.Join("\n", httpMethod, baseUri.GetLeftPart(UriPartial.Authority) + "/" + path.TrimStart('/'), apiVersion, query, body, userToken);
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
			{
				headers[ApiVersionHeader] = apiVersion;
				headers[SignatureHeader] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical)));
			}
			m_logger.DebugFormat("Signed {0} request for api version {1}", httpMethod, apiVersion);
		}
	}
}
