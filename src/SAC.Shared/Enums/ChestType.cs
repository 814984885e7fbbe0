namespace SAC.Shared.Enums
{
	public enum ChestType
	{
		Bronze,
		Silver,
		Gold,
		Quest,
		BRONZE = Bronze,
		SILVER = Silver,
		GOLD = Gold
	}
}
