namespace SAC.Shared.DTO
{
	public class PlayerNameRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string PlayerName { get; set; }
	}
}
