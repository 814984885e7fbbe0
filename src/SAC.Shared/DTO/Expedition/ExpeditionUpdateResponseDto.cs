using SAC.Shared.Models;

namespace SAC.Shared.DTO.Expedition
{
	public class ExpeditionUpdateResponseDto : BaseResponseDTO
	{
		public CharacterData CharacterData { get; set; }
	}
}
