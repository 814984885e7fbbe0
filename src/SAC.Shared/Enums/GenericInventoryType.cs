namespace SAC.Shared.Enums
{
	public enum GenericInventoryType
	{
		ChampionToken,
		CharacterXp
	}
}
