/*
 * Backs an invite button for one configured invitation app. On Awake it looks up the app's URL
 * scheme and decides whether the app is present. On click it either shows an app-not-available
 * popup or hands the invite to the invitation service.
 */
using UnityEngine;

public class InviteButtonController : MonoBehaviour
{
	[SerializeField] private InvitationApp m_invitationApp;
	[SerializeField] AnimatedButton m_button;

	/// <summary>
	/// Defaults to true, so a missing button or an unconfigured scheme leaves invites enabled.
	/// </summary>
	private bool m_appIsInstalled = true;

	void Awake()
	{
		if (!m_button)
		{
			return;
		}
			
	    string urlScheme = GeInviteButtonUrlScheme();

        if (urlScheme != null)
        {
            // On Android, WhatsApp and Twitter are checked by package name; every other case
            // relies on CanOpenUrl for the scheme.
            if (urlScheme.Contains("whatsapp") && Application.platform == RuntimePlatform.Android)
            {
                m_appIsInstalled = IsAppInstalled("com.whatsapp");
            }
            else if (urlScheme.Contains("twitter") && Application.platform == RuntimePlatform.Android)
            {
                m_appIsInstalled = IsAppInstalled("com.twitter.android");
            }
            else
            {
                m_appIsInstalled = DIContainerConfiguration.GetSystemInfo().CanOpenUrl(urlScheme);
            }
        }
	}

	private string GeInviteButtonUrlScheme()
	{
		string urlScheme;
		return DIContainerConfiguration.InvitationAppConfig.TryGetValue(m_invitationApp, out urlScheme) ? urlScheme : null;
	}

	public void OnInviteClick()
	{
	    if (!m_appIsInstalled)
		{
	        DIContainer.PopupService.DisplayNotificationPopup("popup_notification_txt_appnotavailable", null);
			return;
		}

		DIContainer.GetInvitationService().Invite(m_invitationApp);
	}

	bool IsAppInstalled(string bundleID)
	{
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject pm = ca.Call<AndroidJavaObject>("getPackageManager");
		
		AndroidJavaObject launchIntent = null;
		try{
			// Android's getLaunchIntentForPackage returns null for a package with no launch
			// intent. An exception also leaves launchIntent null, which counts as not installed.
			launchIntent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage",bundleID);
		} catch (System.Exception e) {
			Debug.Log("exception"+e.Message);
	      }

		if(launchIntent == null)
			return false; 
		else 
			return true;
	}
}
