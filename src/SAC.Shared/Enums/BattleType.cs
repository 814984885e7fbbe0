namespace SAC.Shared.Enums
{
	public enum BattleType
	{
		PvP,
		Dungeon,
		Stage
	}
}
