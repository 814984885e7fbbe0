namespace SAC.Shared.DTO.Friend
{
	public class AskStaminaRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
	}
}
