namespace SAC.Shared.Enums
{
	public enum DialogPositionType
	{
		one
	}
}
