namespace SAC.Shared.Enums
{
	public enum ItemRarity
	{
		Common = 0,
		Uncommon,
		Rare,
		Epic,
		Legendary,
		Artifact,
		COMMON = Common
	}
}
