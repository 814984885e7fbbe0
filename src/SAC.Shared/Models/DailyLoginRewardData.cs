using System.Collections.Generic;

namespace SAC.Shared.Models
{
	public class DailyLoginRewardData
	{
		public string NameId { get; set; }
		public long StartDay { get; set; }
		public Dictionary<string, DailyLoginRewardDayData> Days { get; set; }
	}
}
