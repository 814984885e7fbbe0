public interface IRangedSkill
{
	float SkillRange { get; }
}
