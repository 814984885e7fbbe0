namespace SAC.Shared.DTO.Expedition
{
	public class ClaimExpeditionRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
	}
}
