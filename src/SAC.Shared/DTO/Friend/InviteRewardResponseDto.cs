namespace SAC.Shared.DTO.Friend
{
	public class InviteRewardResponseDto : BaseResponseDTO
	{
	}
}
