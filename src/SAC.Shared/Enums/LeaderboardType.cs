namespace SAC.Shared.Enums
{
	public enum LeaderboardType
	{
		PowerRanking,
		PvpRanking,
		MasterRanking,
		CombatPower = PowerRanking,
		Mastery = MasterRanking,
		PvpRank = PvpRanking,
		Leaderboard_PvP = PvpRanking
	}
}
