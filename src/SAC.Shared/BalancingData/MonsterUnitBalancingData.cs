using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class MonsterUnitBalancingData : IUnitBalancingData
	{
		public string NameId { get; set; }
		public string LocaId { get; set; }
		public string IconName { get; set; }
		public string UnitMesh { get; set; }
		public bool Boss { get; set; }
		public int LaneWidth { get; set; }
		public int LaneLength { get; set; }
		public float SizeScale { get; set; }
		public int SpawnStrength { get; set; }
		public string BaseMeleeAttack { get; set; }
		public string BaseRangeAttack { get; set; }
		public bool PreferRangedCombat { get; set; }
		public float RangeAttackRange { get; set; }
		public float MeleeBaseAttackDuration { get; set; }
		public float RangeBaseAttackDuration { get; set; }
		public List<string> MonsterSkill { get; set; }
		public List<PassiveAttribute> PassiveAttribute { get; set; }
	}
}
