// Stand-in for Prime31's EtceteraAndroid (Prime31): permissions are granted, toasts show nothing.
namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static void showToast(string text, bool useShortDuration)
		{
		}

		public static bool checkSelfPermission(string permission)
		{
			return true;
		}

		public static bool shouldShowRequestPermissionRationale(string permission)
		{
			return false;
		}

		public static void requestPermissions(string[] permissions, int requestCode)
		{
			EtceteraAndroidManager.RaiseRequestPermissionsResult(permissions);
		}
	}
}
