public enum AttentionDataType
{
	CategoryEternal,
	LastWitnessedEvents,
	LastWitnessedInventoryChange,
	LastInventoryChange,
	ConsumableMerchant,
	EquipmentMerchant,
	ArenaShop,
	AdventureShop,
	Currency,
	GoldCategory,
	DiamondCategory
}
