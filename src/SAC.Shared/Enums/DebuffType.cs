namespace SAC.Shared.Enums
{
	public enum DebuffType
	{
		None,
		ShadowStrike,
		Freeze,
		Stun,
		Slow
	}
}
