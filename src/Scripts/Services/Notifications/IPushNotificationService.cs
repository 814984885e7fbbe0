public interface IPushNotificationService
{
	IPushNotificationService InitAndroid(string googleConsoleProjectId, string androidPlatformApplicationArn);

	IPushNotificationService InitIos(string iOSPlatformApplicationArn);

	void RegisterDevice();

	void UnregisterDevice();
}
