using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class ShopOfferBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string CategoryId { get; set; }
		public int SlotId { get; set; }
		public int SortPriority { get; set; }
		public string LocaId { get; set; }
		public string AssetIconId { get; set; }
		public string CurrencyOfferContent { get; set; }
		public List<string> OfferChests { get; set; }
		public KeyValuePair<InventorySubType, float> Price { get; set; }
		public KeyValuePair<InventorySubType, float> DiscountPrice { get; set; }
		public float DiscountPercentagePrice { get; set; }
		public long DiscountEndDateTime { get; set; }
		public List<Requirement> Requirement { get; set; }
		public List<Requirement> DisplayRequirements { get; set; }
		public List<FunctionTriggerType> FunctionTriggers { get; set; }
		public int MinLevelRange { get; set; }
		public int MaxLevelRange { get; set; }
		public KeyValuePair<string, int> TimedPayoutMission { get; set; }
	}
}
