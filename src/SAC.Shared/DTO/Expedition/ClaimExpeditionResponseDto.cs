using SAC.Shared.Models;

namespace SAC.Shared.DTO.Expedition
{
	public class ClaimExpeditionResponseDto : BaseResponseDTO
	{
		public CharacterData Character { get; set; }
		public byte[] InventoryBlob { get; set; }
	}
}
