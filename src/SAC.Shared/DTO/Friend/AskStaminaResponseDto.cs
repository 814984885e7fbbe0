namespace SAC.Shared.DTO.Friend
{
	public class AskStaminaResponseDto : BaseResponseDTO
	{
	}
}
