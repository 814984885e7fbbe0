// Stand-in for the Fyber SDK's FyberLogger (FyberPlugin): keeps the logging switch.
namespace FyberPlugin
{
	public static class FyberLogger
	{
		private static bool s_enabled;

		public static void EnableLogging(bool enabled)
		{
			s_enabled = enabled;
		}
	}
}
