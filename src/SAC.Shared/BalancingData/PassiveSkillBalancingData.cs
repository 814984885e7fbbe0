using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class PassiveSkillBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string IconName { get; set; }
		public SpiritSlot SkillSlot { get; set; }
		public string BonusAttribute { get; set; }
		public float BonusPerLevel { get; set; }
	}
}
