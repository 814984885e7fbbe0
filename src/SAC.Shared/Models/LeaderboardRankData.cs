using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public class LeaderboardRankData
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string Playername { get; set; }
		public int Level { get; set; }
		public int ChampionLevel { get; set; }
		public int Combatpower { get; set; }
		public int Mastery { get; set; }
		public int PvpWins { get; set; }
		public int Rank { get; set; }
		public int Trend { get; set; }
		public Dictionary<InventorySubType, InventoryData> EquippedItems { get; set; }
		public Dictionary<SpiritSlot, InventoryData> EquippedSpirits { get; set; }
	}
}
