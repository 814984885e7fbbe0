using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class ResourceBalancingData : IBalancingData, IItemBalancingData
	{
		public string NameId { get; set; }
		public string IconName { get; set; }
		public string LocaIdent { get; set; }
		public int Rarity { get; set; }
		public int SellValue { get; set; }
		public InventorySubType ResourceType { get; set; }
	}
}
