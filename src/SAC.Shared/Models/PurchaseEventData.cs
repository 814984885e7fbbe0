namespace SAC.Shared.Models
{
	public class PurchaseEventData
	{
		public long EventStartTimestamp { get; set; }
		public bool IsClaimed { get; set; }
	}
}
