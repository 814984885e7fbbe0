using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class SkillBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string IconName { get; set; }
		public int CoolDown { get; set; }
		public float Duration { get; set; }
		public int UltimateBonus { get; set; }
		public SkillTargetType EnemyTargetType { get; set; }
		public SkillTargetType FriendTargetType { get; set; }
		public List<string> FriendImpact { get; set; }
		public List<string> EnemyImpact { get; set; }
		public Dictionary<string, float> SkillParameters { get; set; }
		public List<SkillCondition> SkillCondition { get; set; }
		public PvPaiSkillType PvPaiSkillType { get; set; }
	}
}
