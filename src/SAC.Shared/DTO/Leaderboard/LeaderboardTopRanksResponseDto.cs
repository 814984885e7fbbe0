using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO.Leaderboard
{
	public class LeaderboardTopRanksResponseDto : BaseResponseDTO
	{
		public List<LeaderboardRankData> Ranks { get; set; }
		public int CharacterRank { get; set; }
		public int CharacterTrend { get; set; }
	}
}
