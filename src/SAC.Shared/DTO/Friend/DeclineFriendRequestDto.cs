using System.Collections.Generic;

namespace SAC.Shared.DTO.Friend
{
	public class DeclineFriendRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public List<string> FriendIds { get; set; }
	}
}
