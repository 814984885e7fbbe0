using System.Collections.Generic;

namespace SAC.Shared.DTO
{
	public class PvpEndRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string EnemyAccountId { get; set; }
		public string EnemyCharacterId { get; set; }
		public bool Win { get; set; }
		public int ArenaDuration { get; set; }
		public List<string> SkillsTaken { get; set; }
		public List<string> SpiritsTaken { get; set; }
		public bool HasAutoBattleUsed { get; set; }
	}
}
