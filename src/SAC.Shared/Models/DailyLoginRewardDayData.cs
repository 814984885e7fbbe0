namespace SAC.Shared.Models
{
	public class DailyLoginRewardDayData
	{
		public long ClaimTime { get; set; }
	}
}
