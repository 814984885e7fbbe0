using SAC.Shared.Enums;

namespace SAC.Shared.DTO
{
	public class BaseResponseDTO
	{
		public RESTResultEnum Result { get; set; }
		public string ErrorLocaIdent { get; set; }
		public long Timestamp { get; set; }
	}
}
