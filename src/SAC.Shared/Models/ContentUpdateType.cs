namespace SAC.Shared.Models
{
	public enum ContentUpdateType
	{
		Add,
		Remove,
		Change
	}
}
