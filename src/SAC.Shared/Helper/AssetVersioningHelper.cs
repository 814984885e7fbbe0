using System.IO;

namespace SAC.Shared.Helper
{
	public static class AssetVersioningHelper
	{
		private const char VersionSeparator = '_';

		public static int GetVersionNumberFromAssetFilename(string versionizedFilename)
		{
			if (string.IsNullOrEmpty(versionizedFilename))
			{
				return 0;
			}
			string name = Path.GetFileNameWithoutExtension(versionizedFilename);
			int separatorIndex = name.LastIndexOf(VersionSeparator);
			int version;
			if (separatorIndex < 0 || !int.TryParse(name.Substring(separatorIndex + 1), out version))
			{
				return 0;
			}
			return version;
		}
	}
}
