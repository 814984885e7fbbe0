using SAC.Shared.Enums;

namespace SAC.Shared.DTO.Leaderboard
{
	public class LeaderboardTopRanksRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public LeaderboardType LeaderboardType { get; set; }
	}
}
