using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO.Friend
{
	public class GetSuggestedFriendsResponseDto : BaseResponseDTO
	{
		public List<FriendBundleData> SuggestedFriends { get; set; }
	}
}
