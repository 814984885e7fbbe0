namespace SAC.Shared.Enums
{
	public enum TutorialCustomTrigger
	{
		NoTrigger,
		FirstMultiplayerBattle,
		FirstDailyMissionClaimable,
		EnoughSpiritSoulsForSpirit,
		EnoughPvPPointsToClaim
	}
}
