namespace SAC.Shared.DTO
{
	public class PvpRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
	}
}
