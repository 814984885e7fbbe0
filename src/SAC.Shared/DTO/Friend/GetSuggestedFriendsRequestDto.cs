namespace SAC.Shared.DTO.Friend
{
	public class GetSuggestedFriendsRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public int CombatPower { get; set; }
	}
}
