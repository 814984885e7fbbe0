using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class DungeonDifficultySetting
	{
		public string DungeonNameId { get; set; }
		public int Difficulty { get; set; }
		public int UnlockLevel { get; set; }
		public int DungeonChances { get; set; }
		public List<string> Stages { get; set; }
		public Dictionary<string, string> LootPreviews { get; set; }
	}
}
