// Stand-in for the AWS Unity SDK's AmazonServiceCallback (Amazon.Runtime), missing from the .NET package.
namespace Amazon.Runtime
{
	public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject)
		where TRequest : AmazonWebServiceRequest
		where TResponse : AmazonWebServiceResponse;
}
