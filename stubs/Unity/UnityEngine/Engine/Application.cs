// Stand-in for Unity's Application (UnityEngine), written from what the game calls; values come from the stand-in settings.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static event Action quitting;

		public static RuntimePlatform platform { get; set; } = StandInSettings.GetEnum("platform", RuntimePlatform.Android);

		public static bool isEditor { get; set; } = StandInSettings.Get("isEditor", "false") == "true";

		public static bool isPlaying { get; set; } = true;

		public static string version { get; set; } = StandInSettings.Get("version", "1.0.0");

		public static string persistentDataPath { get; set; } = StandInSettings.Get("persistentDataPath", Path.Combine(Path.GetTempPath(), "unity-standin", "persistent"));

		public static string dataPath { get; set; } = StandInSettings.Get("dataPath", Path.Combine(Path.GetTempPath(), "unity-standin", "data"));

		public static int targetFrameRate { get; set; } = -1;

		public static NetworkReachability internetReachability { get; set; } = StandInSettings.GetEnum("internetReachability", NetworkReachability.ReachableViaLocalAreaNetwork);

		public static void OpenURL(string url)
		{
			Console.WriteLine("[Application] OpenURL " + url);
		}

		public static bool CanStreamedLevelBeLoaded(string levelName)
		{
			return SceneManagement.SceneManager.IsRegistered(levelName);
		}

		public static void Quit()
		{
			Console.WriteLine("[Application] Quit");
			isPlaying = false;
			if (quitting != null)
			{
				quitting();
			}
		}
	}
}
