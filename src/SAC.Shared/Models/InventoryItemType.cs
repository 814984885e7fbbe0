namespace SAC.Shared.Models
{
	public enum InventoryItemType
	{
		Resource = 8,
		Armor = 2,
		Weapon = 1,
		Accessoire = 3,
		Fubead = 72
	}
}
