namespace SAC.Shared.Enums
{
	public enum ResourceType
	{
		FuBead = 72
	}
}
