namespace SAC.Shared.DTO.Friend
{
	public class GetFriendsRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
	}
}
