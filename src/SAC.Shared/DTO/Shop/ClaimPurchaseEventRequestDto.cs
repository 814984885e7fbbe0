namespace SAC.Shared.DTO.Shop
{
	public class ClaimPurchaseEventRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string PurchaseEventNameId { get; set; }
	}
}
