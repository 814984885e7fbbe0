namespace Chimera.UI
{
	public enum MenuState
	{
		Inactive,
		Active
	}
}
