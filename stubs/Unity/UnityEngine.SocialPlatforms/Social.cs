// Stand-in for Unity's Social (UnityEngine): there is no social platform, users are looked up among the profiles made known to it.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static readonly List<IUserProfile> knownUsers = new List<IUserProfile>();

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			List<string> ids = new List<string>(userIDs);
			callback(knownUsers.FindAll(user => ids.Contains(user.id)).ToArray());
		}
	}
}
