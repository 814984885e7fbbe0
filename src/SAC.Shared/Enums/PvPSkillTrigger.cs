namespace SAC.Shared.Enums
{
	public enum PvPSkillTrigger
	{
		EnemiesInSkillArea,
		HasTarget,
		LowHealth,
		HasDebuffsOrHasBeenPositioned
	}
}
