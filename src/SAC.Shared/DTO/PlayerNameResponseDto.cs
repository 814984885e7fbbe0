namespace SAC.Shared.DTO
{
	public class PlayerNameResponseDto : BaseResponseDTO
	{
	}
}
