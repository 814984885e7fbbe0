namespace SAC.Shared.Enums
{
	public enum GachaCostType
	{
		Diamond,
		Free,
		Key,
		Gold
	}
}
