namespace SAC.Shared.Enums
{
	public enum PassiveAttribute
	{
		StunableStopSlowRoot
	}
}
