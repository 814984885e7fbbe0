namespace SAC.Shared.DTO.Friend
{
	public class InviteFriendResponseDto : BaseResponseDTO
	{
	}
}
