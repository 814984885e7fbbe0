namespace SAC.Shared.Enums
{
	public enum SpawnType
	{
		All,
		Static,
		StaticAddChance,
		Unique,
		Normal
	}
}
