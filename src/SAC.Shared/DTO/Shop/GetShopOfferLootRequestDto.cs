namespace SAC.Shared.DTO.Shop
{
	public class GetShopOfferLootRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string RestockShopCategoryId { get; set; }
	}
}
