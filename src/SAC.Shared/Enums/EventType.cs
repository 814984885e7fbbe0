namespace SAC.Shared.Enums
{
	public enum EventType
	{
		Combat,
		Shop,
		UserDefined,
		Blitz
	}
}
