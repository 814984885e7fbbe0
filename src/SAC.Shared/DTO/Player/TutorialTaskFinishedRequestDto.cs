namespace SAC.Shared.DTO.Player
{
	public class TutorialTaskFinishedRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string FinishedTutorialTask { get; set; }
	}
}
