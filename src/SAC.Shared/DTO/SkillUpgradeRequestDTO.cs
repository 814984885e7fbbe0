using System.Collections.Generic;

namespace SAC.Shared.DTO
{
	public class SkillUpgradeRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public Dictionary<string, int> SkillsToUpgrade { get; set; }
	}
}
