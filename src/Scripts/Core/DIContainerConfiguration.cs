using System.Collections.Generic;
using UnityEngine;

public static class DIContainerConfiguration
{
	private static readonly ClientSystemInfo s_systemInfo = new ClientSystemInfo();

	private static readonly Dictionary<InvitationApp, string> s_invitationAppConfig = new Dictionary<InvitationApp, string>
	{
		{ InvitationApp.Twitter, "twitter://" },
		{ InvitationApp.Whatsapp, "whatsapp://" },
		{ InvitationApp.EMail, "mailto:" },
		{ InvitationApp.SMS, "sms:" }
	};

	public static int BalancingDataVersion { get; set; }

	public static bool UseCompressedWebRequests { get; set; }

	public static bool IsDevServerBuild
	{
		get { return !GetServerEnvironment().StartsWith("live"); }
	}

	public static Dictionary<InvitationApp, string> InvitationAppConfig
	{
		get { return s_invitationAppConfig; }
	}

	public static string ClientVersionNumber()
	{
		return Application.version;
	}

	public static string GetServerEnvironment()
	{
		return SACServerConfiguration.CurrentEnvironment;
	}

	public static ClientSystemInfo GetSystemInfo()
	{
		return s_systemInfo;
	}

	public static string GetSacSupportUrl()
	{
		return SACServerConfiguration.GameServerBaseUrl + "support";
	}

	public static string GetSacFeedbackUrl()
	{
		return SACServerConfiguration.GameServerBaseUrl + "feedback";
	}

	public static Dictionary<string, string> GetPlayerAnalyticsData()
	{
		return new Dictionary<string, string>
		{
			{ "device_model", SystemInfo.deviceModel },
			{ "os", SystemInfo.operatingSystem },
			{ "platform", Application.platform.ToString() },
			{ "client_version", ClientVersionNumber() },
			{ "country", s_systemInfo.GetLocalCountryCode() }
		};
	}
}
