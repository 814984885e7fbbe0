namespace SAC.Shared.DTO
{
	public class PingRequestDTO : BaseRequestDTO
	{
	}
}
