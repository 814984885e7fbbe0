namespace SAC.Shared.Enums
{
	public enum MissionResult
	{
		Claimed,
		MetaMissionClaimed,
		IncreaseCurrentAmount,
		NotifyMissionRewardClaimed
	}
}
