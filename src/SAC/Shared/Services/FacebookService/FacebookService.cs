using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace SAC.Shared.Services.FacebookService
{
	public class FacebookService
	{
		private static string GraphUrl
		{
			get { return Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_URL") ?? SACServerConfiguration.GameServerBaseUrl + "graph/"; }
		}

		public void Init(Action onInitialized)
		{
			FB.Init(() =>
			{
				if (onInitialized != null)
				{
					onInitialized();
				}
			});
		}

		public bool IsLoggedIn()
		{
			return FB.IsLoggedIn;
		}

		public void Login(Action<ILoginResult> loginCallback)
		{
			FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, result =>
			{
				if (loginCallback != null)
				{
					loginCallback(result);
				}
			});
		}

		public void Logout()
		{
			FB.LogOut();
		}

		public string GetUserId()
		{
			return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null;
		}

		public void GetUserFirstname(Action<string> callback)
		{
			FB.API("/me?fields=first_name", HttpMethod.GET, result =>
			{
				object firstName = null;
				if (callback != null)
				{
					callback(result != null && result.ResultDictionary != null && result.ResultDictionary.TryGetValue("first_name", out firstName) ? firstName as string : null);
				}
			});
		}

		public void GetFriendsPlayingApp(Action<IGraphResult> callback)
		{
			FB.API("/me/friends?fields=id,name", HttpMethod.GET, result =>
			{
				if (callback != null)
				{
					callback(result);
				}
			});
		}

		public void GetFriendsIdsPlayingApp(Action<IGraphResult> callback)
		{
			FB.API("/me/friends?fields=id", HttpMethod.GET, result =>
			{
				if (callback != null)
				{
					callback(result);
				}
			});
		}

		public void GetFriendPictureUrl(string facebookId, Action<string> callback)
		{
			if (callback != null)
			{
				callback(GraphUrl + facebookId + "/picture?type=square");
			}
		}

		public WWW GetFriendPicture(string facebookId)
		{
			return new WWW(GraphUrl + facebookId + "/picture?type=square");
		}

		public void InviteFriends(string invitationUrl, string imageUrl, Action<List<string>> invitedFriendsCallback)
		{
			if (invitedFriendsCallback != null)
			{
				invitedFriendsCallback(new List<string>());
			}
		}

		public void ShareLink(string shareUrl, Action<string, string> shareCallback)
		{
			if (shareCallback != null)
			{
				shareCallback(shareUrl, null);
			}
		}
	}
}
