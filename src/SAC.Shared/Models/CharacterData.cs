using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public class CharacterData
	{
		public string CharacterId { get; set; }
		public int Level { get; set; }
		public int ChampionLevel { get; set; }
		public int CombatPower { get; set; }
		public int Mastery { get; set; }
		public int MasteryRank { get; set; }
		public int PowerRank { get; set; }
		public int PvpRank { get; set; }
		public long CreationTime { get; set; }
		public int LastInventoryId { get; set; }
		public List<InventoryData> Inventory { get; set; }
		public Dictionary<InventorySubType, string> EquippedItems { get; set; }
		public Dictionary<SkillSlot, string> EquippedSkills { get; set; }
		public Dictionary<SpiritSlot, string> EquippedSpirits { get; set; }
		public CharacterStatsData CharacterStatsData { get; set; }
		public Dictionary<string, MissionData> ActiveMissions { get; set; }
		public List<string> ProgressIdentsConfirmed { get; set; }
		public List<string> ProgressIdentsUnconfirmed { get; set; }
		public Dictionary<TimerType, long> Timers { get; set; }
		public List<FeatureType> UnlockedFeatures { get; set; }
	}
}
