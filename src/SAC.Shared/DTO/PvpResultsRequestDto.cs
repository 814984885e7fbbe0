namespace SAC.Shared.DTO
{
	public class PvpResultsRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
	}
}
