using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class GetPvpRanksResponseDto : BaseResponseDTO
	{
		public List<LeaderboardRankData> Ranks { get; set; }
	}
}
