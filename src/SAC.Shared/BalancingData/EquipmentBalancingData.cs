using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class EquipmentBalancingData : IBalancingData, IItemBalancingData
	{
		public string NameId { get; set; }
		public string IconName { get; set; }
		public string LocaIdent { get; set; }
		public int Rarity { get; set; }
		public int SellValue { get; set; }
		public int MaxRarity { get; set; }
		public int Tier { get; set; }
		public int RequiredLevel { get; set; }
		public string PrefabName { get; set; }
		public string EvolveInto { get; set; }
		public Dictionary<string, float> PrimaryStats { get; set; }
		public Dictionary<string, float> AdditionalStats { get; set; }
	}
}
