using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class GachaResponseDto : BaseResponseDTO
	{
		public CharacterData Character { get; set; }
		public byte[] InventoryBlob { get; set; }
		public byte[] GachaLootBlob { get; set; }
	}
}
