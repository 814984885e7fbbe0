namespace SAC.Shared.DTO
{
	public class OpenMessagesRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string[] MessagesId { get; set; }
	}
}
