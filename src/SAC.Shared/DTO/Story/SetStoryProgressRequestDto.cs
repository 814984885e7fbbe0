namespace SAC.Shared.DTO.Story
{
	public class SetStoryProgressRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string LastStoryStepFinished { get; set; }
	}
}
