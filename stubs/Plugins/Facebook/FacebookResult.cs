// Stand-in for the Facebook SDK's result classes (Facebook.Unity): plain answer data.
using System.Collections.Generic;

namespace Facebook.Unity
{
	internal class FacebookResult : ILoginResult, IGraphResult
	{
		public string Error { get; set; }

		public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();

		public bool Cancelled { get; set; }

		public AccessToken AccessToken { get; set; }
	}
}
