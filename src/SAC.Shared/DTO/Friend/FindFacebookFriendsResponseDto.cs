using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO.Friend
{
	public class FindFacebookFriendsResponseDto : BaseResponseDTO
	{
		public Dictionary<string, FriendBundleData> FacebookFriends { get; set; }
	}
}
