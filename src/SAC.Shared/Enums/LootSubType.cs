namespace SAC.Shared.Enums
{
	public enum LootSubType
	{
		FriendReputation = (int)InventorySubType.FRIENDREPUTATION
	}
}
