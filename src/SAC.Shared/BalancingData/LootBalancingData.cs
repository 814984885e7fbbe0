using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class LootBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public InventorySubType InventorySubType { get; set; }
		public string ContentName { get; set; }
		public int Value { get; set; }
		public float Span { get; set; }
		public List<Requirement> Requirement { get; set; }
		public KeyValuePair<InventorySubType, float> ShopPrice { get; set; }
	}
}
