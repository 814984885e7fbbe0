// Stand-in for the Facebook SDK's Utilities (Facebook.Unity): typed reads from the SDK's parsed JSON dictionaries.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class Utilities
	{
		public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
		{
			object found;
			if (dictionary.TryGetValue(key, out found) && found is T typed)
			{
				value = typed;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}
