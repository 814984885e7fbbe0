namespace SAC.Shared.DTO.Expedition
{
	public class ExpeditionStartRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string ExpeditionNameId { get; set; }
	}
}
