// Settings of the Unity engine stand-in: defaults overridden by the key=value file named by UNITY_STANDIN_SETTINGS.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class StandInSettings
	{
		private static Dictionary<string, string> s_values;

		public static string Get(string key, string defaultValue)
		{
			if (s_values == null)
			{
				s_values = Read(Environment.GetEnvironmentVariable("UNITY_STANDIN_SETTINGS"));
			}
			string value;
			return s_values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return int.TryParse(Get(key, null), out value) ? value : defaultValue;
		}

		public static T GetEnum<T>(string key, T defaultValue) where T : struct
		{
			T value;
			return Enum.TryParse(Get(key, null), true, out value) ? value : defaultValue;
		}

		private static Dictionary<string, string> Read(string path)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return values;
			}
			foreach (string line in File.ReadAllLines(path))
			{
				int separator = line.IndexOf('=');
				if (separator > 0 && !line.TrimStart().StartsWith("#"))
				{
					values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
				}
			}
			return values;
		}
	}
}
