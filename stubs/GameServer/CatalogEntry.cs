// Game server stand-in: one priced thing the stand-in sells or hands out (shop offer, gacha, stage, expedition, reward).
using System.Collections.Generic;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public class CatalogEntry
	{
		public InventorySubType CostType { get; set; }
		public int Cost { get; set; }
		public int Duration { get; set; }
		public int UpdateFrequency { get; set; }
		public int Points { get; set; }
		public string Loot { get; set; }
		public List<InventoryData> Items { get; set; }
		public Dictionary<string, int> Chances { get; set; }
	}
}
