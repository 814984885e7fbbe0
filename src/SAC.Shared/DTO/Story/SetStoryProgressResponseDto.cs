namespace SAC.Shared.DTO.Story
{
	public class SetStoryProgressResponseDto : BaseResponseDTO
	{
	}
}
