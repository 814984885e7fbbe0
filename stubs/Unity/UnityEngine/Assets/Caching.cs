// Stand-in for Unity's Caching (UnityEngine), written from what the game calls: an in-memory cache of the downloaded bundle versions.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Caching
	{
		private static readonly Dictionary<string, long> s_cached = new Dictionary<string, long>();

		public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;

		public static long spaceOccupied
		{
			get
			{
				long total = 0;
				foreach (long size in s_cached.Values)
				{
					total += size;
				}
				return total;
			}
		}

		public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }

		public static bool IsVersionCached(string url, int version)
		{
			return s_cached.ContainsKey(url + "#" + version);
		}

		public static bool CleanCache()
		{
			s_cached.Clear();
			return true;
		}

		internal static void Add(string url, int version, long size)
		{
			s_cached[url + "#" + version] = size;
		}
	}
}
