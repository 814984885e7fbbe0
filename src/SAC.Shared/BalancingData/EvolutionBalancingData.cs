using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class EvolutionBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int GoldCost { get; set; }
		public Dictionary<string, int> EvolveResourcesArmor { get; set; }
		public Dictionary<string, int> EvolveResourcesWeapon { get; set; }
		public Dictionary<string, int> EvolveResourcesJewelry { get; set; }
	}
}
