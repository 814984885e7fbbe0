using System.Collections.Generic;

namespace SAC.Shared.DTO
{
	public class ClaimPvpRewardsRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public List<string> Rewards { get; set; }
	}
}
