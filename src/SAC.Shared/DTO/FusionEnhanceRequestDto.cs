using System.Collections.Generic;

namespace SAC.Shared.DTO
{
	public class FusionEnhanceRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string ItemToEnhance { get; set; }
		public List<string> FusionItems { get; set; }
	}
}
