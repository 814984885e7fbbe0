namespace SAC.Shared.Enums
{
	public enum GenericInventoryType
	{
		ChampionToken = InventorySubType.ChampionExperience,
		CharacterXp = InventorySubType.Experience
	}
}
