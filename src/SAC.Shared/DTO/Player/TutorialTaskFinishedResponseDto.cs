namespace SAC.Shared.DTO.Player
{
	public class TutorialTaskFinishedResponseDto : BaseResponseDTO
	{
	}
}
