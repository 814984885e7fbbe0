using System.Collections.Generic;

namespace SAC.Shared.DTO.Character
{
	public class CharactersRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public List<KeyValuePair<string, string>> AccountAndCharacter { get; set; }
	}
}
