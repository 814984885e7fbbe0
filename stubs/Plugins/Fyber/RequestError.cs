// Stand-in for the Fyber SDK's RequestError (FyberPlugin): why a request failed.
namespace FyberPlugin
{
	public class RequestError
	{
		public string Description { get; set; }
	}
}
