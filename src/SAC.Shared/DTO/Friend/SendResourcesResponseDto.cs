namespace SAC.Shared.DTO.Friend
{
	public class SendResourcesResponseDto : BaseResponseDTO
	{
	}
}
