namespace SAC.Shared.Models
{
	public class AccountData
	{
		public string AccountId { get; set; }
		public string BanReason { get; set; }
		public long BannedUntil { get; set; }
		public long CreationDate { get; set; }
		public string Culture { get; set; }
		public string EMail { get; set; }
		public long FacebookId { get; set; }
		public string GamecenterId { get; set; }
		public string GooglePlayId { get; set; }
		public string PublisherId { get; set; }
		public long TwitterId { get; set; }
		public string VendorId { get; set; }
		public bool IsGuestAccount { get; set; }
		public string ReferralCode { get; set; }
		public string Usertoken { get; set; }
		public long TokenExpiresAt { get; set; }
	}
}
