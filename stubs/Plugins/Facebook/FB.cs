// Stand-in for the Facebook SDK's FB (Facebook.Unity): not signed in unless the setting facebookTestUserId names a test player; no network.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string testUserId = StandInSettings.Get("facebookTestUserId", null);
			if (!string.IsNullOrEmpty(testUserId))
			{
				AccessToken.CurrentAccessToken = new AccessToken(testUserId, "test-token-" + testUserId);
			}
			FacebookResult result = new FacebookResult();
			result.AccessToken = AccessToken.CurrentAccessToken;
			result.Cancelled = AccessToken.CurrentAccessToken == null;
			if (callback != null)
			{
				callback(result);
			}
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			FacebookResult result = new FacebookResult();
			if (IsLoggedIn)
			{
				result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
				result.ResultDictionary["data"] = new List<object>();
			}
			else
			{
				result.Error = "Not signed in to Facebook";
			}
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
