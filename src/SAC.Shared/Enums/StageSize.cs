namespace SAC.Shared.Enums
{
	public enum StageSize
	{
		SMALL,
		DEFAULT
	}
}
