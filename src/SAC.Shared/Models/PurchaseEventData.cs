namespace SAC.Shared.Models
{
	public class PurchaseEventData
	{
	}
}
