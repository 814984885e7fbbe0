using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public class StageStatsData
	{
		public Dictionary<ChapterDifficulty, int> StarsByChapterDifficulty { get; set; }
		public int NumberOfTriesToday { get; set; }
	}
}
