using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class ConsumablesBalancingData : IBalancingData, IItemBalancingData
	{
		public string NameId { get; set; }
		public string IconName { get; set; }
		public string LocaIdent { get; set; }
		public int Rarity { get; set; }
		public int SellValue { get; set; }
		public float Cooldown { get; set; }
		public SkillTargetType TargetType { get; set; }
		public List<string> Impacts { get; set; }
	}
}
