namespace SAC.Shared.DTO.Account
{
	public class LinkAccountRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public long FacebookId { get; set; }
		public string GamecenterId { get; set; }
		public string PublisherId { get; set; }
		public long TwitterId { get; set; }
		public string GooglePlayId { get; set; }
	}
}
