namespace SAC.Shared.Models
{
	public class FriendBundleData
	{
	}
}
