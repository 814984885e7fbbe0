// Stand-in for Prime31's EtceteraAndroidManager (Prime31): raises the permission result at once, every permission granted.
using System;

namespace Prime31
{
	public static class EtceteraAndroidManager
	{
		public class PermissionsResult
		{
			public string[] permissions;

			public int[] grantResults;
		}

		public static event Action<PermissionsResult> onRequestPermissionsResultEvent;

		internal static void RaiseRequestPermissionsResult(string[] permissions)
		{
			if (onRequestPermissionsResultEvent != null)
			{
				onRequestPermissionsResultEvent(new PermissionsResult { permissions = permissions, grantResults = new int[permissions.Length] });
			}
		}
	}
}
