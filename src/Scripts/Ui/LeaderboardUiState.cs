public enum LeaderboardUiState
{
	Power,
	PvP,
	Master
}
