namespace SAC.Shared.DTO.Friend
{
	public class GiveStaminaResponseDto : BaseResponseDTO
	{
	}
}
