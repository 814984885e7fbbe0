namespace SAC.Shared.Models
{
	public class SocialRequestsData
	{
		public long LastAskStaminaTimestamp { get; set; }
	}
}
