using SAC.Shared.Models;

namespace SAC.Shared.DTO.Shop
{
	public class InAppPurchaseRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public PurchaseAnalyticsData PurchaseAnalytics { get; set; }
	}
}
