/*
 * Hosts the friendlist category tabs and keeps friend data and tab badges current. Initialize
 * pushes a UI stack state, shows a notice when not logged in with Facebook and refreshes friends.
 * It fetches from the server only when the FriendData cache is invalid. Once data is ready it
 * raises the ally count event, updates the badges, optionally opens the Allies category and calls
 * the caller's callback. Tabs look this scene up through the Root registry to update badges.
 */
using Chimera.UI;
using System.Collections.Generic;
using UnityEngine;

public class FriendlistUIScene : CategorizedBaseUIScene
{
    #region Fields

    [SerializeField]
    private GameObject m_noFbConnection;
    #endregion

    #region Properties

    #endregion

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // Registers the scene so the category tabs can find it through the Root registry.
        m_root.Registry.AddMonoBehaviour<FriendlistUIScene>(this);
    }

    #endregion

    #region BaseUIScene Methods

    public void Initialize(System.Action initFinishCallback)
    {
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Friends", CloseThisUi);

        bool isFbLoggedIn = ControllerContainer.SocialData.IsLoggedInWithFacebook(true);
        m_noFbConnection.SetActive(!isFbLoggedIn);

        RefreshFriendsFromServer(initFinishCallback, true);
    }

    public void RefreshFriendsFromServer(System.Action initFinishCallback, bool initCategoryOnFinish)
    {
        if (ControllerContainer.FriendData.IsCacheInvalid)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
            // In the callback the spinner is hidden after the finish work, and the incentive popup
            // follows.
            ControllerContainer.FriendData.UpdateContent(delegate(List<SAC.Shared.Models.FriendBundleData> response)
            {
                OnFriendsRefreshFinished(initFinishCallback, initCategoryOnFinish);
                m_root.HideLoadingSpinner();

            ControllerContainer.FriendData.DisplayIncentivePopup(null);
        });
        }
        else
        {
            // With a valid cache no request is made and the finish work runs right away.
            m_root.HideLoadingSpinner();
            OnFriendsRefreshFinished(initFinishCallback, initCategoryOnFinish);
        }
    }

    public void UpdateCategoryNotifications()
    {
        // The Allies badge lights when keys can be sent or stamina requested; the Requests badge
        // lights when incoming requests exist.
        ToggleCategoryNotification("Allies", ControllerContainer.FriendData.CanSendKeys() || ControllerContainer.FriendData.CanRequestStamina());
        ToggleCategoryNotification("Requests", ControllerContainer.FriendData.HasIncomingRequests());
    }

    private void OnFriendsRefreshFinished(System.Action initFinishCallback, bool initCategoryOnFinish)
    {
        if (ControllerContainer.EventRegistry.OnUpdateAllyAmount != null)
        {
            ControllerContainer.EventRegistry.OnUpdateAllyAmount(ControllerContainer.FriendData.GetFriendCount(SAC.Shared.Enums.FriendStatus.ACCEPTED));
        }

        UpdateCategoryNotifications();

        // Passing true opens the Allies category with "Menu_Camp" as the second argument.
        if (initCategoryOnFinish)
        {
            Initialize("Allies", "Menu_Camp");
        }

        if (initFinishCallback != null)
        {
            initFinishCallback();
        }
    }

    #endregion
}
