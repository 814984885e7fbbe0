namespace SAC.Shared.DTO.Friend
{
	public class InviteRewardRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string ReferralCode { get; set; }
		public bool IsFacebookFriend { get; set; }
	}
}
