using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class SkillImpactBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int SkillLevel { get; set; }
		public SkillType SkillType { get; set; }
		public ImpactType ImpactType { get; set; }
		public DamageType DamageType { get; set; }
		public TextType TextType { get; set; }
		public SkillBuffType BuffType { get; set; }
		public float BuffChance { get; set; }
		public float BuffDuration { get; set; }
		public float Value { get; set; }
		public float RankupValue { get; set; }
		public ScaleAttribute ScaleAttribute { get; set; }
		public float ScaleValue { get; set; }
		public float AdditionalValue { get; set; }
		public string EffectName { get; set; }
	}
}
