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
		public Dictionary<InventorySubType, int> SpiritResilience { get; set; }
		public Dictionary<InventorySubType, int> SpiritUltimate { get; set; }
		public Dictionary<InventorySubType, int> SpiritMagicResist { get; set; }
		public Dictionary<InventorySubType, int> SpiritSkillDamage { get; set; }
		public Dictionary<InventorySubType, int> SpiritCritChance { get; set; }
		public Dictionary<InventorySubType, int> SpiritReducedCooldown { get; set; }
		public Dictionary<InventorySubType, int> SpiritArmorRating { get; set; }
		public Dictionary<InventorySubType, int> SpiritDRfromPlayers { get; set; }
		public Dictionary<InventorySubType, int> SpiritEvade { get; set; }
		public Dictionary<InventorySubType, int> SpiritLifePerKill { get; set; }
		public Dictionary<InventorySubType, int> SpiritPenetration { get; set; }
		public Dictionary<InventorySubType, int> SpiritThorns { get; set; }
	}
}
