// Stand-in for the Fyber SDK's VirtualCurrencyCallback (FyberPlugin): what a virtual currency request reports to.
namespace FyberPlugin
{
	public interface VirtualCurrencyCallback
	{
		void OnRequestError(RequestError error);

		void OnError(VirtualCurrencyErrorResponse response);

		void OnSuccess(VirtualCurrencyResponse response);
	}
}
