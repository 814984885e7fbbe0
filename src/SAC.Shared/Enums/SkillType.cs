namespace SAC.Shared.Enums
{
	public enum SkillType
	{
		BasicAttack,
		Ultimate,
		WeaponSkill
	}
}
