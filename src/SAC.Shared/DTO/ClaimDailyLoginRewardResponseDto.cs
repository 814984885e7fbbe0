namespace SAC.Shared.DTO
{
	public class ClaimDailyLoginRewardResponseDto : BaseResponseDTO
	{
	}
}
