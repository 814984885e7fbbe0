namespace SAC.Shared.DTO.Character
{
	public class UpsightMilestoneRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string MilestoneName { get; set; }
		public string ProductId { get; set; }
		public int Quantity { get; set; }
		public string SignatureData { get; set; }
	}
}
