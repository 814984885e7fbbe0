using System.Collections.Generic;

namespace SAC.Shared.DTO.Friend
{
	public class AcceptFriendRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public List<string> Friends { get; set; }
	}
}
