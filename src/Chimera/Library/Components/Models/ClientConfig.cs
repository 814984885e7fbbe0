namespace Chimera.Library.Components.Models
{
	public class ClientConfig
	{
		public string AdjustToken { get; set; }
		public string BranchIoKeyLive { get; set; }
		public string BranchIoKeyTest { get; set; }
		public string BranchIoUri { get; set; }
		public string FyberAppId { get; set; }
		public string FyberUserId { get; set; }
		public string FyberSecurityToken { get; set; }
		public string GooglePlayStorePublicKey { get; set; }
		public string InvitationAppImage { get; set; }
		public string PrivacyPolicyURL { get; set; }
		public string LorveVexSignUpURL { get; set; }
		public string AwsIdentityPoolId { get; set; }
		public string AwsTopicSubscriptionArn { get; set; }
		public string GoogleConsoleProjectId { get; set; }
		public string AwsAndroidPlatformApplicationArn { get; set; }
	}
}
