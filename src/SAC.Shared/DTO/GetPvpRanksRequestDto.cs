using System.Collections.Generic;

namespace SAC.Shared.DTO
{
	public class GetPvpRanksRequestDto : BaseRequestDTO
	{
		public List<KeyValuePair<string, string>> AccountAndCharacter { get; set; }
	}
}
