using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class DungeonBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int Chances { get; set; }
		public List<string> DungeonLootPreviews { get; set; }
		public Dictionary<int, List<string>> DifficultyStages { get; set; }
		public Dictionary<int, int> DifficultyUnlockLevels { get; set; }
		public Dictionary<int, Dictionary<string, string>> DifficultyLootPreviews { get; set; }

		public Dictionary<int, DungeonDifficultySetting> GetDungeonDifficultySettings()
		{
			Dictionary<int, DungeonDifficultySetting> settings = new Dictionary<int, DungeonDifficultySetting>();
			if (DifficultyStages == null)
			{
				return settings;
			}
			foreach (KeyValuePair<int, List<string>> stages in DifficultyStages)
			{
				if (stages.Value == null || stages.Value.Count == 0)
				{
					continue;
				}
				int unlockLevel = 0;
				if (DifficultyUnlockLevels != null)
				{
					DifficultyUnlockLevels.TryGetValue(stages.Key, out unlockLevel);
				}
				Dictionary<string, string> lootPreviews = null;
				if (DifficultyLootPreviews != null)
				{
					DifficultyLootPreviews.TryGetValue(stages.Key, out lootPreviews);
				}
				settings.Add(stages.Key, new DungeonDifficultySetting
				{
					DungeonNameId = NameId,
					Difficulty = stages.Key,
					UnlockLevel = unlockLevel,
					DungeonChances = Chances,
					Stages = stages.Value,
					LootPreviews = lootPreviews ?? new Dictionary<string, string>()
				});
			}
			return settings;
		}
	}
}
