namespace SAC.Shared.Enums
{
	public enum ExpeditionStatus
	{
		Completed,
		Started,
		Finished,
		Ignored,
		Idle,
		Claimed
	}
}
