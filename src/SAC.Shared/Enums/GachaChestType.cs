namespace SAC.Shared.Enums
{
	public enum GachaChestType
	{
		Bronze,
		Silver,
		Gold,
		None
	}
}
