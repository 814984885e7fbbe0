namespace SAC.Shared.DTO
{
	public class GetAllMissionsRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
	}
}
