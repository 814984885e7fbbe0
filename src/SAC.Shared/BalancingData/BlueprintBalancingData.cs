using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class BlueprintBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string Product { get; set; }
		public int GoldCost { get; set; }
		public Dictionary<string, int> NeededResources { get; set; }
	}
}
