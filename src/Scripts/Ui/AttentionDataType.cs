public enum AttentionDataType
{
	CategoryEternal,
	LastWitnessedEvents,
	LastWitnessedInventoryChange,
	LastInventoryChange
}
