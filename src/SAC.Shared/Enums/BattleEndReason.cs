namespace SAC.Shared.Enums
{
	public enum BattleEndReason
	{
		Escaped,
		Surrender,
		Lost,
		Won,
		WIN = Won
	}
}
