// Stand-in for the Facebook SDK's AccessToken (Facebook.Unity): the signed-in player's token, null when not signed in.
namespace Facebook.Unity
{
	public class AccessToken
	{
		public AccessToken(string userId, string tokenString)
		{
			UserId = userId;
			TokenString = tokenString;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; private set; }

		public string TokenString { get; private set; }

		public override string ToString()
		{
			return UserId;
		}
	}
}
