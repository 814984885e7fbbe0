// Stand-in for Unity's Caching (UnityEngine), written from what the game calls: an in-memory cache of the downloaded bundle versions and their bytes.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Caching
	{
		private static readonly Dictionary<string, byte[]> s_cached = new Dictionary<string, byte[]>();

		public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;

		public static long spaceOccupied
		{
			get
			{
				long total = 0;
				foreach (byte[] data in s_cached.Values)
				{
					total += data.Length;
				}
				return total;
			}
		}

		public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }

		public static bool IsVersionCached(string url, int version)
		{
			return Get(url, version) != null;
		}

		public static bool CleanCache()
		{
			lock (s_cached)
			{
				s_cached.Clear();
			}
			return true;
		}

		internal static void Add(string url, int version, byte[] data)
		{
			lock (s_cached)
			{
				s_cached[url + "#" + version] = data;
			}
		}

		internal static byte[] Get(string url, int version)
		{
			lock (s_cached)
			{
				byte[] data;
				return s_cached.TryGetValue(url + "#" + version, out data) ? data : null;
			}
		}
	}
}
