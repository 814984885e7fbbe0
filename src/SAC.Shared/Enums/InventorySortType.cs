namespace SAC.Shared.Enums
{
	public enum InventorySortType
	{
		Consumables,
		Resources,
		Equipment,
		UnitEquippedInventory,
		EquippedInventory,
		NewInventory
	}
}
