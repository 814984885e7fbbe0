using System.Collections.Generic;

namespace SAC.Shared.DTO.Shop
{
	public class ActivateSpecialOfferRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public List<string> SpecialOfferNameIds { get; set; }
	}
}
