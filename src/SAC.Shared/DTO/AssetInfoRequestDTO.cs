namespace SAC.Shared.DTO
{
	public class AssetInfoRequestDTO : BaseRequestDTO
	{
		public string StoreVersion { get; set; }
	}
}
