using SAC.Shared.Models;

namespace SAC.Shared.DTO.Expedition
{
	public class ExpeditionStartResponseDto : BaseResponseDTO
	{
		public ExpeditionData CurrentExpedition { get; set; }
	}
}
