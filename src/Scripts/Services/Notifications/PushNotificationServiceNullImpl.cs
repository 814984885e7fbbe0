/*
 * Stands in where push notifications are not used: each IPushNotificationService call only logs
 * its own name, and both init methods return this so that calls can still be chained.
 */
using UnityEngine;

public class PushNotificationServiceNullImpl : IPushNotificationService
{
    public IPushNotificationService InitAndroid(string googleConsoleProjectId, string androidPlatformApplicationArn)
    {
        DebugLog.Log(GetType(), "InitAndroid");
        return this;
    }

    public IPushNotificationService InitIos(string iOSPlatformApplicationArn)
    {
        DebugLog.Log(GetType(), "InitIos");
        return this;
    }

    public void RegisterDevice()
    {
        DebugLog.Log(GetType(), "RegisterDevice");
    }

    public void UnregisterDevice()
    {
        DebugLog.Log(GetType(), "UnregisterDevice");
    }
}
