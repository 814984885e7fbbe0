using System.Collections.Generic;
using SAC.Shared.Models;

namespace SAC.Shared.DTO.Friend
{
	public class GetFriendsResponseDto : BaseResponseDTO
	{
		public List<FriendBundleData> Friends { get; set; }
		public int NumberOfFriendReferalCodesUsed { get; set; }
	}
}
