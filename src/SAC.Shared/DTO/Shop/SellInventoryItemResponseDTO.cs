using SAC.Shared.Models;

namespace SAC.Shared.DTO.Shop
{
	public class SellInventoryItemResponseDTO : BaseResponseDTO
	{
		public CharacterData Character { get; set; }
		public byte[] InventoryBlob { get; set; }
	}
}
