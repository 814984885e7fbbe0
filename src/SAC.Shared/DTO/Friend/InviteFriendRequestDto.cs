namespace SAC.Shared.DTO.Friend
{
	public class InviteFriendRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string FriendId { get; set; }
		public bool IsFacebookFriend { get; set; }
		public bool IsGamecenterFriend { get; set; }
		public bool IsGooglePlayFriend { get; set; }
	}
}
