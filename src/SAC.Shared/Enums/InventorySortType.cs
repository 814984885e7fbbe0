namespace SAC.Shared.Enums
{
	public enum InventorySortType
	{
		Consumables,
		Resources,
		Equipment,
		EquippedInventory,
		NewInventory = Equipment,
		UnitEquippedInventory = Resources
	}
}
