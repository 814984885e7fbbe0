namespace SAC.Shared.Enums
{
	public enum BuffType
	{
	}
}
