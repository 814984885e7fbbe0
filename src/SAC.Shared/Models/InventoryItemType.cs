namespace SAC.Shared.Models
{
	public enum InventoryItemType
	{
		Resource,
		Armor,
		Weapon,
		Accessoire,
		Fubead
	}
}
