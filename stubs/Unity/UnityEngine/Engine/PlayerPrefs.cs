// Stand-in for Unity's PlayerPrefs (UnityEngine), written from what the game calls: kept in a file under the folder from the settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> s_values;
		private static string s_filePath = Path.Combine(StandInSettings.Get("playerPrefsFolder", Application.persistentDataPath), "PlayerPrefs.json");

		public static string filePath
		{
			get { return s_filePath; }
			set
			{
				s_filePath = value;
				s_values = null;
			}
		}

		private static Dictionary<string, string> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = File.Exists(filePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) : new Dictionary<string, string>();
					AppDomain.CurrentDomain.ProcessExit += (sender, args) => Save();
				}
				return s_values;
			}
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = "i" + value.ToString(CultureInfo.InvariantCulture);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) && value[0] == 'i' ? int.Parse(value.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = "f" + value.ToString("R", CultureInfo.InvariantCulture);
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) && value[0] == 'f' ? float.Parse(value.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = "s" + value;
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) && value[0] == 's' ? value.Substring(1) : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void Save()
		{
			if (s_values == null)
			{
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
			File.WriteAllText(filePath, JsonSerializer.Serialize(s_values));
		}
	}
}
