// Stand-in for the AWS SDK's CognitoAWSCredentials (Amazon.CognitoIdentity, not served here): no Cognito identity can be had without the network, so asking for credentials fails.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
	public class CognitoAWSCredentials : AWSCredentials
	{
		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			IdentityPoolId = identityPoolId;
			Region = region;
		}

		public string IdentityPoolId { get; private set; }

		public RegionEndpoint Region { get; private set; }

		public override ImmutableCredentials GetCredentials()
		{
			throw new AmazonClientException("No Cognito identity for pool " + IdentityPoolId + ": the stand-in does not call the network");
		}
	}
}
