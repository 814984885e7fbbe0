namespace SAC.Shared.BalancingData
{
	public class PurchasableUnitBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string ProductId { get; set; }
		public string PlayStoreProductId { get; set; }
		public string DiscountProductId { get; set; }
		public string PlayStoreDiscountProductId { get; set; }
		public bool IsSpecialOffer { get; set; }
	}
}
