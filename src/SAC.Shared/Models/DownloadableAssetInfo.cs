namespace SAC.Shared.Models
{
	public class DownloadableAssetInfo
	{
	}
}
