namespace SAC.Shared.Enums
{
	public enum ScaleAttribute
	{
		AttackPower,
		CurrentHealth,
		MaxHealth
	}
}
