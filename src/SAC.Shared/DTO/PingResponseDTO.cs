namespace SAC.Shared.DTO
{
	public class PingResponseDTO : BaseResponseDTO
	{
	}
}
