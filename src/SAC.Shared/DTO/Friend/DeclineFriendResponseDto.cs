namespace SAC.Shared.DTO.Friend
{
	public class DeclineFriendResponseDto : BaseResponseDTO
	{
	}
}
