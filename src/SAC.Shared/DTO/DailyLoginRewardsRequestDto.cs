namespace SAC.Shared.DTO
{
	public class DailyLoginRewardsRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
	}
}
