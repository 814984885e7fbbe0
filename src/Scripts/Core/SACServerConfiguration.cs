using System;
using System.Collections.Generic;
using Chimera.AssetManagement;

public static class SACServerConfiguration
{
	public enum ServerRegions
	{
		EU_WEST_1_IRELAND,
		US_EAST_1_NORTHVIRGINIA,
		AP_SOUTHEAST_1_SINGAPORE
	}

	public const string ServerUrlSetting = "SAC_SERVER_URL";
	public const string ServerPortSetting = "SAC_SERVER_PORT";
	public const string ServerEnvironmentSetting = "SAC_SERVER_ENVIRONMENT";
	public const int DefaultServerPort = 5080;
	public const string DefaultServerEnvironment = "local";
	public const string ThreeFigureServerApiVersion = "1.0.0";

	private static string s_environmentForTesting;
	private static ServerRegions? s_regionForTesting;

	public static string GameServerBaseUrl
	{
		get
		{
			string url = Environment.GetEnvironmentVariable(ServerUrlSetting);
			if (string.IsNullOrEmpty(url))
			{
				int port;
				if (!int.TryParse(Environment.GetEnvironmentVariable(ServerPortSetting), out port))
				{
					port = DefaultServerPort;
				}
				url = "http://127.0.0.1:" + port + "/";
			}
			return url.EndsWith("/") ? url : url + "/";
		}
	}

	public static string AssetsPathUrl
	{
		get { return GameServerBaseUrl + "assets"; }
	}

	public static string ThreeFigureStoreVersion
	{
		get
		{
			string[] versionParts = UnityEngine.Application.version.Split('.');
			string[] threeFigures = { "0", "0", "0" };
			for (int i = 0; i < threeFigures.Length && i < versionParts.Length; i++)
			{
				threeFigures[i] = versionParts[i];
			}
			return string.Join(".", threeFigures);
		}
	}

	public static List<AssetBundleMetaData> AssetBundleMetaDataList
	{
		get
		{
			List<AssetBundleMetaData> bundles = new List<AssetBundleMetaData>();
			foreach (AssetProviderCategory category in Enum.GetValues(typeof(AssetProviderCategory)))
			{
				bundles.Add(new AssetBundleMetaData { DefaultFilename = ("AssetProvider" + category + "_android.assetbundle").ToLowerInvariant(), AssetProviderCategory = category });
			}
			return bundles;
		}
	}

	public static string CurrentEnvironment
	{
		get
		{
			if (!string.IsNullOrEmpty(s_environmentForTesting))
			{
				return s_environmentForTesting;
			}
			string environment = Environment.GetEnvironmentVariable(ServerEnvironmentSetting);
			return string.IsNullOrEmpty(environment) ? DefaultServerEnvironment : environment;
		}
	}

	public static ServerRegions? CurrentRegion
	{
		get { return s_regionForTesting; }
	}

	public static string GetDashedApiVersion()
	{
		return ThreeFigureServerApiVersion.Replace('.', '-');
	}

	public static void SetCurrentServerEnvironmentAndRegionForTesting(string environment, ServerRegions region)
	{
		s_environmentForTesting = environment;
		s_regionForTesting = region;
		DebugLog.Log(typeof(SACServerConfiguration), "Server environment set to " + environment + " in " + region);
	}

	public static void SetServerUrlToDefaultForTesting()
	{
		s_environmentForTesting = null;
		s_regionForTesting = null;
		DebugLog.Log(typeof(SACServerConfiguration), "Server environment reset to " + CurrentEnvironment);
	}
}
