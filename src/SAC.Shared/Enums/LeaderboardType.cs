namespace SAC.Shared.Enums
{
	public enum LeaderboardType
	{
		PowerRanking,
		PvpRanking,
		MasterRanking,
		CombatPower,
		Mastery,
		PvpRank,
		Leaderboard_PvP
	}
}
