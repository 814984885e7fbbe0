using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class AssetInfoResponseDTO : BaseResponseDTO
	{
		public Dictionary<string, DownloadableAssetInfo> AssetFilesMap { get; set; }
		public long AccumulatedSize { get; set; }
	}
}
