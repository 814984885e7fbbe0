using System.Collections.Generic;

namespace SAC.Shared.DTO.Shop
{
	public class SellInventoryItemRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public Dictionary<string, int> InventoryItemsToSell { get; set; }
	}
}
