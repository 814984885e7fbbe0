using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class DailyLoginRewardBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public List<string> RewardNameId { get; set; }
	}
}
