namespace SAC.Shared.Enums
{
	public enum GameModeType
	{
		PvP,
		PvE
	}
}
