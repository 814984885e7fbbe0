namespace SAC.Shared.DTO
{
	public class FusionEvolveRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string ItemToEvolve { get; set; }
	}
}
