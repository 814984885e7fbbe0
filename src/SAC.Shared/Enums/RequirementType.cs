namespace SAC.Shared.Enums
{
	public enum RequirementType
	{
		CHARACTER_LEVEL,
		VIP,
		MainQuestPart
	}
}
