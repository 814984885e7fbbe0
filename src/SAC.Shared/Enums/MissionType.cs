namespace SAC.Shared.Enums
{
	public enum MissionType
	{
		MonthlyLogin,
		Daily
	}
}
