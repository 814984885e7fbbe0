namespace SAC.Shared.Enums
{
	public enum ItemRarity
	{
		Common = 1,
		Uncommon,
		Rare,
		Epic,
		Legendary,
		Artifact,
		COMMON = Common
	}
}
