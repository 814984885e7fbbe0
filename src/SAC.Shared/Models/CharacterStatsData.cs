using System.Collections.Generic;

namespace SAC.Shared.Models
{
	public class CharacterStatsData
	{
		public Dictionary<string, StageStatsData> MapProgress { get; set; }
		public Dictionary<string, KeyValuePair<int, long>> BoughtShopOffer { get; set; }
		public Dictionary<int, int> OpenedGachaChestType { get; set; }
		public Dictionary<string, int> OpenedGacha { get; set; }
		public Dictionary<string, int> DungeonChancesUsedToday { get; set; }
		public int TotalPvpWins { get; set; }
		public int PvpRewardPoints { get; set; }
		public List<string> PvpRewardsClaimed { get; set; }
		public int NumberOfPvpTriesToday { get; set; }
		public ExpeditionData CurrentExpedition { get; set; }
		public List<string> UpsightMilestones { get; set; }
		public string LastStoryStepFinished { get; set; }
		public bool HasPaidWithRealMoney { get; set; }
	}
}
