using SAC.Shared.Models;

namespace SAC.Shared.DTO.Friend
{
	public class FindByReferralCodeResponseDto : BaseResponseDTO
	{
		public bool FoundReferralCode { get; set; }
		public string AccountId { get; set; }
		public string PlayerName { get; set; }
		public CharacterData CharacterData { get; set; }
		public byte[] InventoryBlob { get; set; }
		public long FacebookId { get; set; }
		public string GamecenterId { get; set; }
		public string GooglePlayId { get; set; }
		public long LastOnlineTimestamp { get; set; }
		public int WarriorLevel { get; set; }
		public int ArcherLevel { get; set; }
		public int SeraphimLevel { get; set; }
	}
}
