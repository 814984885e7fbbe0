// Stand-in for the AWS Unity SDK's AmazonServiceResult (Amazon.Runtime), missing from the .NET package: a call's response or exception.
using System;

namespace Amazon.Runtime
{
	public class AmazonServiceResult<TRequest, TResponse>
		where TRequest : AmazonWebServiceRequest
		where TResponse : AmazonWebServiceResponse
	{
		public AmazonServiceResult(TRequest request, TResponse response, Exception exception, object state)
		{
			Request = request;
			Response = response;
			Exception = exception;
			this.state = state;
		}

		public TRequest Request { get; private set; }

		public TResponse Response { get; private set; }

		public Exception Exception { get; private set; }

		public object state { get; private set; }
	}
}
