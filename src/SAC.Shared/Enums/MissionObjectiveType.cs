namespace SAC.Shared.Enums
{
	public enum MissionObjectiveType
	{
	}
}
