namespace SAC.Shared.DTO
{
	public class PvpStartResponseDto : BaseResponseDTO
	{
	}
}
