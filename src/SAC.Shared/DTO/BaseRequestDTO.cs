namespace SAC.Shared.DTO
{
	public class BaseRequestDTO
	{
		public string UserToken { get; set; }
		public long Timestamp { get; set; }
		public string ClientVersion { get; set; }
		public string PlatformName { get; set; }
	}
}
