namespace SAC.Shared.DTO.Expedition
{
	public class ExpeditionUpdateRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
	}
}
