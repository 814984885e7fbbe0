using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO.Character
{
	public class CharactersResponseDto : BaseResponseDTO
	{
		public List<CharacterBundleData> Characters { get; set; }
	}
}
