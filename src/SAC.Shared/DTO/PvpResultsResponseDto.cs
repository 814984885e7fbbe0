using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class PvpResultsResponseDto : BaseResponseDTO
	{
		public List<PvpResultData> PvpResults { get; set; }
	}
}
