namespace SAC.Shared.Enums
{
	public enum BenefitType
	{
		Consumable
	}
}
