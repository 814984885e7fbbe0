using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class StageBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string LocaId { get; set; }
		public int Chapter { get; set; }
		public ChapterDifficulty Difficulty { get; set; }
		public int StageNumber { get; set; }
		public int StageLevel { get; set; }
		public StageSize StageSize { get; set; }
		public bool IsLastStageOfChapter { get; set; }
		public int StaminaCost { get; set; }
		public int Chances { get; set; }
		public int Players { get; set; }
		public ObjectiveType Objective { get; set; }
		public float TimeLimit { get; set; }
		public Dictionary<int, float> ScoreForTime { get; set; }
		public List<string> Waves { get; set; }
		public bool IgnoreWaveLevel { get; set; }
		public Dictionary<string, float> AttributeModifier { get; set; }
		public List<string> FixedChest { get; set; }
		public Dictionary<string, int> VariableChest { get; set; }
		public int MinNumberOfChest { get; set; }
		public int MaxNumberOfChest { get; set; }
		public string StoryDialog { get; set; }
	}
}
