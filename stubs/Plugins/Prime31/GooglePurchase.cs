// Stand-in for Prime31's GooglePurchase (Prime31): the receipt of a Google Play purchase.
namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased,
			Canceled,
			Refunded
		}

		public string orderId { get; set; }

		public string productId { get; set; }

		public GooglePurchaseState purchaseState { get; set; }

		public string originalJson { get; set; }

		public string signature { get; set; }
	}
}
