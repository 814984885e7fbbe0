using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using SAC.Shared.Models;

public class InventoryBlobHelper
{
	public List<InventoryData> ToInventoryList(byte[] inventoryBlob)
	{
		if (inventoryBlob == null || inventoryBlob.Length == 0)
		{
			return new List<InventoryData>();
		}
		List<InventoryData> inventory = JsonConvert.DeserializeObject<List<InventoryData>>(Encoding.UTF8.GetString(inventoryBlob));
		return inventory ?? new List<InventoryData>();
	}

	public byte[] ToInventoryBlob(List<InventoryData> inventory)
	{
		return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(inventory ?? new List<InventoryData>()));
	}
}
