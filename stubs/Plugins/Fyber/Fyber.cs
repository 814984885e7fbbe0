// Stand-in for the Fyber SDK's Fyber (FyberPlugin): starts at once with the given ids; no network.
namespace FyberPlugin
{
	public class Fyber
	{
		private readonly string m_appId;
		private string m_userId;
		private string m_securityToken;

		private Fyber(string appId)
		{
			m_appId = appId;
		}

		public static Fyber With(string appId)
		{
			return new Fyber(appId);
		}

		public Fyber WithUserId(string userId)
		{
			m_userId = userId;
			return this;
		}

		public Fyber WithSecurityToken(string securityToken)
		{
			m_securityToken = securityToken;
			return this;
		}

		public Settings Start()
		{
			return new Settings();
		}
	}
}
