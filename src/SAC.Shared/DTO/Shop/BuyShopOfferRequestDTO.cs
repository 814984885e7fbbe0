using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.DTO.Shop
{
	public class BuyShopOfferRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string ShopOfferNameId { get; set; }
		public Dictionary<FunctionTriggerType, string[]> TriggerParameters { get; set; }
	}
}
