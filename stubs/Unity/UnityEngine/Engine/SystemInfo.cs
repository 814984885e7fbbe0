// Stand-in for Unity's SystemInfo (UnityEngine), written from what the game calls; values come from the machine or the stand-in settings.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static bool supportsImageEffects { get; set; } = StandInSettings.Get("supportsImageEffects", "true") == "true";

		public static int systemMemorySize { get; set; } = StandInSettings.GetInt("systemMemorySize", (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)));

		public static int graphicsMemorySize { get; set; } = StandInSettings.GetInt("graphicsMemorySize", 1024);

		public static int processorCount { get; set; } = Environment.ProcessorCount;

		public static int processorFrequency { get; set; } = StandInSettings.GetInt("processorFrequency", 2000);

		public static string operatingSystem { get; set; } = StandInSettings.Get("operatingSystem", Environment.OSVersion.ToString());

		public static string deviceModel { get; set; } = StandInSettings.Get("deviceModel", "StandIn");
	}
}
