using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.DTO
{
	public class MissionFinishedRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public List<KeyValuePair<string, MissionResult>> FinishedMissions { get; set; }
	}
}
