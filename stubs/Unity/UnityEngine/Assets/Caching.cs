// Stand-in for Unity's Caching (UnityEngine), written from what the game calls: the downloaded bundle versions kept as files under persistentDataPath, named by the bundle's file name and version as Unity's cache is.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Caching
	{
		public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;

		private static string folder
		{
			get { return Path.Combine(Application.persistentDataPath, "UnityCache"); }
		}

		public static long spaceOccupied
		{
			get { return Directory.Exists(folder) ? Directory.GetFiles(folder).Sum(f => new FileInfo(f).Length) : 0; }
		}

		public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }

		public static bool IsVersionCached(string url, int version)
		{
			return File.Exists(FileOf(url, version));
		}

		public static bool CleanCache()
		{
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
			return true;
		}

		internal static void Add(string url, int version, byte[] data)
		{
			Directory.CreateDirectory(folder);
			string temporary = FileOf(url, version) + "." + Guid.NewGuid().ToString("N");
			File.WriteAllBytes(temporary, data);
			File.Move(temporary, FileOf(url, version), true);
		}

		internal static byte[] Get(string url, int version)
		{
			return IsVersionCached(url, version) ? File.ReadAllBytes(FileOf(url, version)) : null;
		}

		private static string FileOf(string url, int version)
		{
			return Path.Combine(folder, Path.GetFileName(url.Split('?')[0]) + "@" + version);
		}
	}
}
