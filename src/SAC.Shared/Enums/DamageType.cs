namespace SAC.Shared.Enums
{
	public enum DamageType
	{
		Magical,
		Physical
	}
}
