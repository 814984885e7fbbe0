public enum PvPUiState
{
	Arena,
	Reward,
	Rankings
}
