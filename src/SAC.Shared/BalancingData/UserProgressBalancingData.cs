using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class UserProgressBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int CharacterXP { get; set; }
		public int ChampionXP { get; set; }
		public Dictionary<InventorySubType, int> CurrencyRewards { get; set; }
		public Dictionary<InventorySubType, int> ChampionCurrencyRewards { get; set; }
		public List<string> ChestRewards { get; set; }
		public List<string> ChampionChestRewards { get; set; }
		public List<FeatureType> UnlockedFeatures { get; set; }
		public List<FeatureType> UnlockedChampionFeatures { get; set; }
	}
}
