namespace SAC.Shared.DTO
{
	public class GetAllMissionsResponseDto : BaseResponseDTO
	{
	}
}
