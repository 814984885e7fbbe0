namespace SAC.Shared.Models
{
	public class SocialRequestsData
	{
	}
}
