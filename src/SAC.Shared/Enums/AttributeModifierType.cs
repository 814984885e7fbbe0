namespace SAC.Shared.Enums
{
	public enum AttributeModifierType
	{
		Flat,
		PercentileIncreaseAdditive,
		FlatIncrease,
		Percent
	}
}
