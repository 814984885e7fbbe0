using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class SkillCondition
	{
		public ConditionType ConditionType { get; set; }
		public ConditionTargets ConditionTargets { get; set; }
		public float ConditionValue { get; set; }
	}
}
