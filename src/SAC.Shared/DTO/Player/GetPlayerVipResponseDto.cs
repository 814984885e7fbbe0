namespace SAC.Shared.DTO.Player
{
	public class GetPlayerVipResponseDto : BaseResponseDTO
	{
	}
}
