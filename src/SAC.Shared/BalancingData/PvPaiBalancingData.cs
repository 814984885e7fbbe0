using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class PvPaiBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public PvPaiSkillType SkillType { get; set; }
		public bool NPC_IsRange { get; set; }
		public bool PC_IsRange { get; set; }
		public int Priority { get; set; }
		public PvPSkillTrigger SkillTrigger { get; set; }
	}
}
