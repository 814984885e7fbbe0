using System.Collections.Generic;

namespace SAC.Shared.DTO.Friend
{
	public class FindFacebookFriendsRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public List<string> FacebookIds { get; set; }
	}
}
