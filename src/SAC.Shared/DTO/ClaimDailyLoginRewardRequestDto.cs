namespace SAC.Shared.DTO
{
	public class ClaimDailyLoginRewardRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
	}
}
