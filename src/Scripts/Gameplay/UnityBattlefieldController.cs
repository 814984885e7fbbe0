public static class UnityBattlefieldController
{
	public enum BattlefieldLane
	{
		Front,
		Second,
		Back
	}
}
