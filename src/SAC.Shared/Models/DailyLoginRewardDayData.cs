namespace SAC.Shared.Models
{
	public class DailyLoginRewardDayData
	{
	}
}
