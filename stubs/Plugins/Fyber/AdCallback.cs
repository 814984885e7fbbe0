// Stand-in for the Fyber SDK's AdCallback (FyberPlugin): what an ad reports to while it plays.
namespace FyberPlugin
{
	public interface AdCallback
	{
		void OnAdStarted(Ad ad);

		void OnAdFinished(AdResult result);
	}
}
