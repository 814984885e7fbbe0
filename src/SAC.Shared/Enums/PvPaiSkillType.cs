namespace SAC.Shared.Enums
{
	public enum PvPaiSkillType
	{
	}
}
