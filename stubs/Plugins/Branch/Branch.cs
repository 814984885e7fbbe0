// Stand-in for the Branch SDK's Branch: no referral was followed, so sessions start empty; links are empty; no network.
using System.Collections.Generic;

public class Branch
{
	public delegate void BranchCallbackWithUrl(string url, string error);

	public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

	private static BranchUniversalObject s_latestUniversalObject = new BranchUniversalObject();
	private static BranchLinkProperties s_latestLinkProperties = new BranchLinkProperties();

	public static void setDebug()
	{
	}

	public static void accountForFacebookSDKPreventingAppLaunch()
	{
	}

	public static void initSession(BranchCallbackWithBranchUniversalObject callback)
	{
		callback(s_latestUniversalObject, s_latestLinkProperties, null);
	}

	public static BranchUniversalObject getLatestReferringBranchUniversalObject()
	{
		return s_latestUniversalObject;
	}

	public static BranchLinkProperties getLatestReferringBranchLinkProperties()
	{
		return s_latestLinkProperties;
	}

	public static Dictionary<string, object> getLatestReferringParams()
	{
		return new Dictionary<string, object>();
	}

	public static void getShortURL(BranchCallbackWithUrl callback)
	{
		callback(string.Empty, null);
	}

	public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
	{
		callback(string.Empty, null);
	}

	public static void shareLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string message, BranchCallbackWithUrl callback)
	{
		callback(string.Empty, null);
	}
}
