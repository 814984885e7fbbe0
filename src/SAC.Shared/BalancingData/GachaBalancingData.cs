using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class GachaBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public ChestType ChestType { get; set; }
		public int Priority { get; set; }
		public List<Requirement> Requirement { get; set; }
		public Dictionary<InventorySubType, int> Cost { get; set; }
		public Dictionary<InventorySubType, int> OpenTenCost { get; set; }
		public InventorySubType ValidAdSubType { get; set; }
	}
}
