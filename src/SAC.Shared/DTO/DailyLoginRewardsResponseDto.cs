using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class DailyLoginRewardsResponseDto : BaseResponseDTO
	{
		public DailyLoginRewardData DailyLoginRewards { get; set; }
	}
}
