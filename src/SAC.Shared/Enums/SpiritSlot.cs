namespace SAC.Shared.Enums
{
	public enum SpiritSlot
	{
		Armor,
		Count,
		NonSpiritSkill
	}
}
