using System.Collections.Generic;

namespace SAC.Shared.DTO.Account
{
	public class AccountRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string Culture { get; set; }
		public string Email { get; set; }
		public long FacebookId { get; set; }
		public string GamecenterId { get; set; }
		public string GooglePlayId { get; set; }
		public string PublisherId { get; set; }
		public long TwitterId { get; set; }
		public string VendorId { get; set; }
		public int BalancingDataVersion { get; set; }
		public Dictionary<string, string> PlayerAnalytics { get; set; }
		public string StoreVersion { get; set; }
		public bool AppMaximize { get; set; }
	}
}
