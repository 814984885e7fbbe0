using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class ShopCategoryBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public ShopCategoryType ShopCategoryType { get; set; }
		public int DisplaySlot { get; set; }
		public string LocaId { get; set; }
		public string DescriptionLocaId { get; set; }
		public string AssetId { get; set; }
		public string DefaultAnnouncerLocaId { get; set; }
		public string SaleAnnouncerLocaId { get; set; }
		public List<Requirement> Requirement { get; set; }
		public int RestockTime { get; set; }
		public KeyValuePair<InventorySubType, float> RestockPrice { get; set; }
		public KeyValuePair<InventorySubType, float> RestockPriceIncrease { get; set; }
	}
}
