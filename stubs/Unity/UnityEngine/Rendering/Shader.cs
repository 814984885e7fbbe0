// Stand-in for Unity's Shader (UnityEngine), written from what the game calls: global keywords and values are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly HashSet<string> s_keywords = new HashSet<string>();
		private static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();

		public static void EnableKeyword(string keyword)
		{
			s_keywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			s_keywords.Remove(keyword);
		}

		public static bool IsKeywordEnabled(string keyword)
		{
			return s_keywords.Contains(keyword);
		}

		public static void SetGlobalFloat(string name, float value)
		{
			s_globals[name] = value;
		}

		public static void SetGlobalVector(string name, Vector4 value)
		{
			s_globals[name] = value;
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
			s_globals[name] = value;
		}
	}
}
