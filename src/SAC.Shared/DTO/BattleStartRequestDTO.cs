using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.DTO
{
	public class BattleStartRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string Stage { get; set; }
		public ChapterDifficulty Difficulty { get; set; }
		public Dictionary<string, string> CharactersOfOtherPlayers { get; set; }
		public int BlitzAmount { get; set; }
		public string DungeonNameId { get; set; }
	}
}
