namespace SAC.Shared.Models
{
	public class DownloadableAssetInfo
	{
		public string VersionizedFileName { get; set; }
		public int VersionNumber { get; set; }
		public uint Crc32 { get; set; }
	}
}
