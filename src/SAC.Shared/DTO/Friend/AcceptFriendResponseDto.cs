namespace SAC.Shared.DTO.Friend
{
	public class AcceptFriendResponseDto : BaseResponseDTO
	{
	}
}
