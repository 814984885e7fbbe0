using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class PvpResponseDto : BaseResponseDTO
	{
		public List<PvpEnemyData> Enemies { get; set; }
	}
}
