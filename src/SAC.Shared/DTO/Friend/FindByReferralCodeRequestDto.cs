namespace SAC.Shared.DTO.Friend
{
	public class FindByReferralCodeRequestDto : BaseRequestDTO
	{
		public string ReferralCode { get; set; }
	}
}
