namespace SAC.Shared.DTO.Account
{
	public class LinkAccountResponseDto : BaseResponseDTO
	{
	}
}
