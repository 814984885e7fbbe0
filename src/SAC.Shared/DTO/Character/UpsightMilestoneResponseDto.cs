namespace SAC.Shared.DTO.Character
{
	public class UpsightMilestoneResponseDto : BaseResponseDTO
	{
	}
}
