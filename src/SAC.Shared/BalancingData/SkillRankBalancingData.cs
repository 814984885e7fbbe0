using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class SkillRankBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int NeededSkillRanks { get; set; }
		public Dictionary<string, float> AttributModifier { get; set; }
	}
}
