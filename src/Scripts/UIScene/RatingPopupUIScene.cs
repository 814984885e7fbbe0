/*
 * Runs the app-rating prompt. It reads store and feedback URLs from balancing data, counts how
 * often the prompt has been shown and records when it was last shown. The like and dislike buttons
 * each open a confirmation popup whose accept action opens a URL. Both also write 2 into the
 * stored display count.
 */
using UnityEngine;
using SAC.Shared.BalancingData;

public class RatingPopupUIScene : Chimera.UI.BaseUIScene
{
	/// <summary>
	/// Storage key for the display count, which the like and dislike buttons also write to.
	/// </summary>
	private const string RatingPopupDisplayCount = "SACAppRated";
    private const string LastPopupDisplayTimestampIdent = "RatingAppLastDisplayTimestamp";

	private string m_iOSURL;
	private string m_androidURL;
	private string m_doNotLikeURL;

    protected override void Awake ()
	{
		base.Awake ();
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour<RatingPopupUIScene>(this);
		}
	}

	public void Initialize()
	{
		GlobalBalancingData data;
		// Each URL is copied only when its balancing entry exists. A missing entry leaves the
		// field as it was, which is null on the first call.
		if (DIContainer.BalancingProvider.TryGetBalancingData("RatingIOSURL", out data))
		{
			m_iOSURL = data.StringValue;
		}

		if (DIContainer.BalancingProvider.TryGetBalancingData("RatingAndroidURL", out data))
		{
			m_androidURL = data.StringValue;
		}

		if (DIContainer.BalancingProvider.TryGetBalancingData("RatingDontLikeURL", out data))
		{
			m_doNotLikeURL = data.StringValue;
		}
	}

	public void OnSkipButtonPressed()
	{
        // Removes the next stack entry, then reports a decline for the rating popup to the popup
        // service.
        ControllerContainer.UiStack.RemoveNextObjectFromStack();
		DIContainer.PopupService.OnDecline(PopupType.Rating);
	}

	public void IncrementRatingPopupDisplayCount()
	{
	    // Reads the stored count (0 when absent) and adds one, so a third display turns 2 into 3.
	    // Each call also stamps the current time.
	    int ratingPopupDisplayCount = DIContainer.StorageService.GetInt(RatingPopupDisplayCount, 0);
        DIContainer.StorageService.SetInt(RatingPopupDisplayCount, ratingPopupDisplayCount + 1);

        SaveRemindMeLaterTimestamp();
	}

	public void OnLikeGameButtonPressed()
	{
		DIContainer.PopupService.DisplayConfirmationPopup(DIContainer.LocaService.Tr ("popup_rating_yes_header"),
		                                          DIContainer.LocaService.Tr("popup_rating_dsc_rateapp"),
                                                           () => { Application.OpenURL(Application.platform == RuntimePlatform.Android ? m_androidURL : m_iOSURL); });
		// The count is written as soon as the button is pressed, before the player answers the
		// confirmation.
		DIContainer.StorageService.SetInt(RatingPopupDisplayCount, 2);
	}

	public void OnDontLikeGameButtonPressed()
	{
		DIContainer.PopupService.DisplayConfirmationPopup(DIContainer.LocaService.Tr ("popup_rating_no_header"),
		                                          DIContainer.LocaService.Tr("popup_rating_dsc_givefeedback"),
		                                           () => {
		                                               // The feedback URL comes from the container
		                                               // configuration and is logged before it is opened.
		                                               string url = DIContainerConfiguration.GetSacFeedbackUrl();
                                                       DebugLog.Log(string.Format("Opening URL: {0}", url));
                                                       Application.OpenURL(url); }
                                                       );
		DIContainer.StorageService.SetInt(RatingPopupDisplayCount, 2);
	}

    private void SaveRemindMeLaterTimestamp()
    {
        // Stores the current timestamp as a string under its own key.
        DIContainer.StorageService.SetString(LastPopupDisplayTimestampIdent, DIContainer.TimingService.GetCurrentTimestamp().ToString());
    }
}
