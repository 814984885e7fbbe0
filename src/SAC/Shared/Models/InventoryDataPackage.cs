using SAC.Shared.BalancingData;

namespace SAC.Shared.Models
{
	public class InventoryDataPackage
	{
		public InventoryData m_InventoryData;
		public string m_InventoryName;
		public IItemBalancingData m_ItemBalancingData;

		public InventoryDataPackage(InventoryData inventoryData)
		{
			m_InventoryData = inventoryData;
			if (inventoryData == null)
			{
				return;
			}
			m_InventoryName = DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryData.Name);
			m_ItemBalancingData = DIContainer.Inventory.GetItemBalancingData(inventoryData);
		}
	}
}
