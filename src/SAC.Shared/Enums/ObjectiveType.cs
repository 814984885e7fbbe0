namespace SAC.Shared.Enums
{
	public enum ObjectiveType
	{
		DefeatEnemies,
		None
	}
}
