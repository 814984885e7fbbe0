namespace SAC.Shared.Enums
{
	public enum ConditionTargets
	{
		Enemies,
		Self,
		Friends,
		FriendsNotSelf
	}
}
