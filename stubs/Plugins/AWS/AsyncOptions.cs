// Stand-in for the AWS Unity SDK's AsyncOptions (Amazon.Runtime), missing from the .NET package.
namespace Amazon.Runtime
{
	public class AsyncOptions
	{
		public object State { get; set; }
	}
}
