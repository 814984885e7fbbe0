// Stand-in for the Upsight SDK's Upsight: analytics do nothing and no billboard content is ever ready; no network.
public static class Upsight
{
	public static void init()
	{
	}

	public static void recordMilestoneEvent(string scope)
	{
	}

	public static bool isContentReadyForBillboardWithScope(string scope)
	{
		return false;
	}

	public static void prepareBillboard(string scope)
	{
	}

	public static string getPluginVersion()
	{
		return string.Empty;
	}

	public static string getAppToken()
	{
		return string.Empty;
	}

	public static string getPublicKey()
	{
		return string.Empty;
	}

	public static string getSid()
	{
		return string.Empty;
	}
}
