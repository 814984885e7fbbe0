using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class BattleEndResponseDTO : BaseResponseDTO
	{
		public CharacterData Character { get; set; }
		public byte[] InventoryBlob { get; set; }
	}
}
