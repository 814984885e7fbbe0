public interface ISkillCanCancelBuff
{
	void SetBuffForCancel(GEUnit target, BuffEffect buff);

	void CancelSkillBuff();
}
