// Stand-in for the AWS Unity examples' GCM (AWSSDK.Examples): no Google Cloud Messaging here; answers the registration id named by the setting gcmRegistrationId, else a fixed stand-in id.
using System;
using UnityEngine;

namespace AWSSDK.Examples
{
	public static class GCM
	{
		public static void Register(Action<string> onRegisterCallback, params string[] senderIds)
		{
			onRegisterCallback(StandInSettings.Get("gcmRegistrationId", "standin-registration-id"));
		}
	}
}
