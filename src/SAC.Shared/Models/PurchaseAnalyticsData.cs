using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public class PurchaseAnalyticsData
	{
		public string ProductId { get; set; }
		public string TransactionId { get; set; }
		public string TransactionReceipt { get; set; }
		public string OriginalJson { get; set; }
		public string Signature { get; set; }
		public int PurchaseState { get; set; }
		public PaymentPlatform PaymentPlatform { get; set; }
		public double RealAmount { get; set; }
		public string RealCurrency { get; set; }
	}
}
