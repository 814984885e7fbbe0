using SAC.Shared.Models;

namespace SAC.Shared.DTO.Account
{
	public class AccountResponseDto : BaseResponseDTO
	{
		public AccountData Account { get; set; }
		public bool IsNewAccount { get; set; }
	}
}
