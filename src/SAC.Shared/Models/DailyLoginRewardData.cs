namespace SAC.Shared.Models
{
	public class DailyLoginRewardData
	{
	}
}
