namespace SAC.Shared.Models
{
	public class DailyMissionData
	{
		public int FinishAmount { get; set; }
		public bool IsClaimed { get; set; }
		public long StartTime { get; set; }
	}
}
