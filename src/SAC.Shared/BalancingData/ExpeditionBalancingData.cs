using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class ExpeditionBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public long Duration { get; set; }
		public long UpdateFrequency { get; set; }
		public List<Requirement> Requirement { get; set; }
		public Dictionary<string, string> RewardPreviews { get; set; }
	}
}
