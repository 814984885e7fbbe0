using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO.Shop
{
	public class ClaimPurchaseEventResponseDto : BaseResponseDTO
	{
		public byte[] InventoryBlob { get; set; }
		public Dictionary<string, PurchaseEventData> PurchaseEvents { get; set; }
	}
}
