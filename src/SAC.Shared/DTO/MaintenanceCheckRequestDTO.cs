namespace SAC.Shared.DTO
{
	public class MaintenanceCheckRequestDTO : BaseRequestDTO
	{
	}
}
