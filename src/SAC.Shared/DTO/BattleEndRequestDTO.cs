using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.DTO
{
	public class BattleEndRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string Stage { get; set; }
		public BattleEndReason Reason { get; set; }
		public Dictionary<string, int> ConsumedItems { get; set; }
		public int Stars { get; set; }
		public int StageDuration { get; set; }
		public int FriendsRefreshed { get; set; }
		public List<string> SkillsTaken { get; set; }
		public List<string> SpiritsTaken { get; set; }
		public int RemainingEnergy { get; set; }
		public int Revive { get; set; }
		public bool HasAutoBattleUsed { get; set; }
		public string DungeonNameId { get; set; }
	}
}
