namespace Chimera.UI
{
	public enum TransitionActionType
	{
	}
}
