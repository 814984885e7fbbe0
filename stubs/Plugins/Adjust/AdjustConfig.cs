// Stand-in for the Adjust SDK's AdjustConfig (com.adjust.sdk): keeps the app token, environment and log level.
namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		private readonly string m_appToken;
		private readonly AdjustEnvironment m_environment;
		private AdjustLogLevel m_logLevel = AdjustLogLevel.Info;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			m_appToken = appToken;
			m_environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			m_logLevel = logLevel;
		}
	}
}
