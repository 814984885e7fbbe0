namespace SAC.Shared.Models
{
	public class InventoryDataPackage
	{
	}
}
