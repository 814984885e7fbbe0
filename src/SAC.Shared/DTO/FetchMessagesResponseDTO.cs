using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO
{
	public class FetchMessagesResponseDTO : BaseResponseDTO
	{
		public List<MessageData> Messages { get; set; }
	}
}
