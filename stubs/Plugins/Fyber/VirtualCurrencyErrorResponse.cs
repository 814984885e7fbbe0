// Stand-in for the Fyber SDK's VirtualCurrencyErrorResponse (FyberPlugin): a failed virtual currency answer.
namespace FyberPlugin
{
	public class VirtualCurrencyErrorResponse
	{
		public string Type { get; set; }

		public string Code { get; set; }

		public string Message { get; set; }
	}
}
