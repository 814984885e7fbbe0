namespace SAC.Shared.DTO.Player
{
	public class GetPlayerVipRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
	}
}
