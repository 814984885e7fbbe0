using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class UpgradeCostBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public Dictionary<InventorySubType, int> ActiveSkills { get; set; }
		public Dictionary<InventorySubType, int> PassiveSkills { get; set; }
		public Dictionary<InventorySubType, int> UltimateSkill { get; set; }
	}
}
