public abstract class AINpc : AIBase
{
	protected abstract bool IsSkillPossible(out BaseSkill skill);

	protected override bool TryUseSkill()
	{
		BaseSkill skill;
		return IsSkillPossible(out skill) && EnqueueSkill(skill, null);
	}
}
