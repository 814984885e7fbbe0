// Stand-in for Unity's Screen (UnityEngine), written from what the game calls; values come from the stand-in settings.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = StandInSettings.GetInt("screenWidth", 1920);

		public static int height { get; set; } = StandInSettings.GetInt("screenHeight", 1080);

		public static float dpi { get; set; } = StandInSettings.GetInt("screenDpi", 320);

		public static bool fullScreen { get; set; } = true;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}
}
