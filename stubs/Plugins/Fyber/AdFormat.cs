// Stand-in for the Fyber SDK's AdFormat (FyberPlugin).
namespace FyberPlugin
{
	public enum AdFormat
	{
		OFFER_WALL,
		REWARDED_VIDEO,
		INTERSTITIAL,
		BANNER
	}
}
