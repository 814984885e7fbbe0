using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class MonsterLevelScalingBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public Dictionary<string, float> Modifier { get; set; }
	}
}
