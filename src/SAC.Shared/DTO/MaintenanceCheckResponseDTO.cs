namespace SAC.Shared.DTO
{
	public class MaintenanceCheckResponseDTO : BaseResponseDTO
	{
		public long MaintenanceStartTime { get; set; }
		public bool MaintenanceStatus { get; set; }
	}
}
