using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class PlayerUnitBalancingData : IUnitBalancingData
	{
		public string NameId { get; set; }
		public string BaseMeleeAttack { get; set; }
		public string BaseRangeAttack { get; set; }
		public bool PreferRangedCombat { get; set; }
		public float MeleeBaseAttackDuration { get; set; }
		public float RangeBaseAttackDuration { get; set; }
		public List<string> CharacterSkill1 { get; set; }
		public List<string> CharacterSkill2 { get; set; }
		public List<string> CharacterSkill3 { get; set; }
		public List<string> UltimateSkill { get; set; }
		public List<string> StartLoot { get; set; }
	}
}
