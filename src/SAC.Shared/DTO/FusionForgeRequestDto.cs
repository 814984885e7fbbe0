namespace SAC.Shared.DTO
{
	public class FusionForgeRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string BlueprintItemId { get; set; }
		public int Amount { get; set; }
	}
}
