using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO.Shop
{
	public class BuyShopOfferResponseDTO : BaseResponseDTO
	{
		public CharacterData Character { get; set; }
		public byte[] InventoryBlob { get; set; }
		public PlayerVipData VipData { get; set; }
		public Dictionary<string, PurchaseEventData> PurchaseEvents { get; set; }
	}
}
