namespace SAC.Shared.Models
{
	public class DailyMissionData
	{
	}
}
