namespace SAC.Shared.Enums
{
	public enum AttributeCapType
	{
		None,
		Ignore
	}
}
