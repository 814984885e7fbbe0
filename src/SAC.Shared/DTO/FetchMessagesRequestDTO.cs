namespace SAC.Shared.DTO
{
	public class FetchMessagesRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
	}
}
