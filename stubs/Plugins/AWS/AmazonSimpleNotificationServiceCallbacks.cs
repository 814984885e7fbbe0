// Stand-in for the AWS Unity SDK's callback-style SNS calls (Amazon.SimpleNotificationService), missing from the .NET package: runs the .NET call and hands its result to the callback at once.
using System;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.SimpleNotificationService.Model;

namespace Amazon.SimpleNotificationService
{
	public static class AmazonSimpleNotificationServiceCallbacks
	{
		public static void CreatePlatformEndpointAsync(this IAmazonSimpleNotificationService client, CreatePlatformEndpointRequest request, AmazonServiceCallback<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> callback, AsyncOptions options)
		{
			Call(request, () => client.CreatePlatformEndpointAsync(request), callback, options);
		}

		public static void DeleteEndpointAsync(this IAmazonSimpleNotificationService client, DeleteEndpointRequest request, AmazonServiceCallback<DeleteEndpointRequest, DeleteEndpointResponse> callback, AsyncOptions options)
		{
			Call(request, () => client.DeleteEndpointAsync(request), callback, options);
		}

		private static void Call<TRequest, TResponse>(TRequest request, Func<Task<TResponse>> send, AmazonServiceCallback<TRequest, TResponse> callback, AsyncOptions options)
			where TRequest : AmazonWebServiceRequest
			where TResponse : AmazonWebServiceResponse
		{
			TResponse response = null;
			Exception exception = null;
			try
			{
				response = send().GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				exception = e;
			}
			if (callback != null)
			{
				callback(new AmazonServiceResult<TRequest, TResponse>(request, response, exception, options != null ? options.State : null));
			}
		}
	}
}
