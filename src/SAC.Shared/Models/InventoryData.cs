namespace SAC.Shared.Models
{
	public class InventoryData
	{
	}
}
