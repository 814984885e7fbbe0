using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.DTO.Shop
{
	public class GetShopOfferLootResponseDto : BaseResponseDTO
	{
		public byte[] InventoryBlob { get; set; }
		public Dictionary<string, string> ShopOfferLoot { get; set; }
		public Dictionary<string, int> NumberOfRestocks { get; set; }
		public Dictionary<TimerType, long> Timers { get; set; }
	}
}
