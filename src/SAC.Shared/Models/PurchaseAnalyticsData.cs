namespace SAC.Shared.Models
{
	public class PurchaseAnalyticsData
	{
	}
}
