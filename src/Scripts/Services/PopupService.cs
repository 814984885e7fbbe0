using System;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Models;
using UnityEngine;
using SAC.Shared.Enums;

/// <summary>
/// A service, which handles the display of popup types
/// </summary>
public class PopupService
{
    /// <summary>
    /// Represents a popup data class, which can be referenced by a popup type.
    /// It holds the name of the UI-State (ui scene name) and respective callbacks
    /// for closing them.
    /// </summary>
    private class PopupData
    {
        private string m_uiStateName;

        public string UiStateName
        {
            get { return m_uiStateName; }
        }

        public Action AcceptCallback;
        public Action DeclineCallback;
        public bool KeepOverlay;

        public PopupData(string uiStateName)
        {
            m_uiStateName = uiStateName;
        }
    }

    private readonly Dictionary<PopupType, PopupData> m_popupUIScenes = new Dictionary<PopupType, PopupData>
    {
        { PopupType.AllySelection, new PopupData("Popup_AllySelection") },
        { PopupType.Blitz, new PopupData("Popup_Blitz") },
        { PopupType.Confirmation, new PopupData("Popup_Confirmation") },
	    { PopupType.DailyLoginReward, new PopupData("Popup_DailyReward") },
	    { PopupType.FriendInfo, new PopupData("Popup_Friend") },
	    { PopupType.LevelUp, new PopupData("Popup_LevelUp") },
	    { PopupType.MissingCurrency, new PopupData("Popup_MissingCurrency") },
	    { PopupType.Notification, new PopupData("Popup_Notification") },
	    { PopupType.Rating, new PopupData("Popup_Rating") }, 
	    { PopupType.Refresh, new PopupData("Popup_Refresh") },
	    { PopupType.Revive, new PopupData("Popup_Revive") },
        { PopupType.Incentive, new PopupData("Popup_GCIncentive") }
	};

    private Root m_root
    {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); }
    }

    private NotificationPopupUIScene m_notificationPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<NotificationPopupUIScene>(); }
    }

    private ConfirmationPopupUIScene m_confirmationPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<ConfirmationPopupUIScene>(); }
    }

    private LevelUpPopupUIScene m_levelUpPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<LevelUpPopupUIScene>(); }
    }

    private MissingCurrencyPopupUIScene m_missingCurrencyPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<MissingCurrencyPopupUIScene>(); }
    }

    private RefreshPopupUIScene m_refreshPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<RefreshPopupUIScene>(); }
    }

    private RevivePopupUIScene m_revivePopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<RevivePopupUIScene>(); }
    }

    private RatingPopupUIScene m_ratingPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<RatingPopupUIScene>(); }
    }

    private DailyLoginRewardPopupUIScene m_dailyLoginRewardPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<DailyLoginRewardPopupUIScene>(); }
    }

    private BlitzBattleRewardPopupUIScene m_blitzBattleRewardPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<BlitzBattleRewardPopupUIScene>(); }
    }

    private FriendInfoPopupUIScene m_friendInfoPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<FriendInfoPopupUIScene>(); }
    }

    private AllySelectionUIScene m_allySelectionPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<AllySelectionUIScene>(); }
    }

    private IncentivePopupUIScene m_incentivePopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<IncentivePopupUIScene>(); }
    }

    /// <summary>
    /// Displays a localized notification popup with given accept and decline callbacks.
    /// </summary>
    /// <param name="locaIdentToDisplay">The localized string, which is displayed.</param>
    /// <param name="acceptCallback">Action, which is executed when OK was pressed.</param>
    /// <param name="declineCallback">Action, which is executed when CLOSE was pressed.</param>
    /// <param name="switchToPopup">A switch, which let's the new popup replace the current with pushing this new popup</param>
    /// <param name="formatStrings">Format strings, which are input into the quest description.</param>
    /// <param name="confirmButtonIdent">Specifies the local identification of the confirmation button.</param>
    /// <param name="noLocaFallbackText">Text, which is supposed to display on the notification, but no localized texts are available</param>
    /// <param name="displayAcceptButton">Switches the visibility of the accept button</param>
    /// <param name="displayCloseButton">Switches the visibility of the close button</param>
    /// <param name="playSound">Play open popup sound.</param>
    /// /// <param name="confirmButtonNoLocaText">No loca text to display on confirm button.</param>
    /// <param name="headerIdent">Header localization string.</param>
    public void DisplayNotificationPopup(string locaIdentToDisplay, Action acceptCallback = null, Action declineCallback = null, bool switchToPopup = false,
        string[] formatStrings = null, bool keepOverlay = false, string confirmButtonIdent = "", string noLocaFallbackText = "", bool displayAcceptButton = true,
        bool displayCloseButton = true, bool playSound = true, string confirmButtonNoLocaText = "", string headerIdent = "")
    {
        SetPopupData(PopupType.Notification, acceptCallback, declineCallback, keepOverlay);

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.Notification, () =>
        {
            if (m_notificationPopupUiScene == null)
            {
                return;
            }

            if (playSound)
            {
                m_root.AudioManager.PlayFromAsset("Sfx_UI_Notification");
            }

            if (!DIContainer.LocaService.Initialized && !string.IsNullOrEmpty(noLocaFallbackText))
            {
                m_notificationPopupUiScene.SetNotificationText(formatStrings != null
                    ? string.Format(noLocaFallbackText, formatStrings)
                    : noLocaFallbackText);

                if (!string.IsNullOrEmpty(confirmButtonNoLocaText))
                {
                    m_notificationPopupUiScene.SetButtonText(confirmButtonNoLocaText);
                }
            }
            else
            {
                m_notificationPopupUiScene.SetHeaderText(DIContainer.LocaService.Tr(string.IsNullOrEmpty(headerIdent) ? "ui_popup_notification_header" : headerIdent));
                var notificationText = DIContainer.LocaService.Tr(locaIdentToDisplay);

                m_notificationPopupUiScene.SetNotificationText(formatStrings != null
                    ? string.Format(notificationText, formatStrings)
                    : notificationText);

                var confirmButtonText = DIContainer.LocaService.Tr(string.IsNullOrEmpty(confirmButtonIdent)
                    ? "ui_notification_popup_confirm" : confirmButtonIdent);

                m_notificationPopupUiScene.SetButtonText(confirmButtonText);
            }

            m_notificationPopupUiScene.ToggleAcceptButton(displayAcceptButton);
            m_notificationPopupUiScene.ToggleCloseButton(displayCloseButton);
        }, switchToPopup);
    }

    /// <summary>
    /// Displays a hardcoded forced update popup
    /// </summary>
    /// <param name="acceptCallback">Optional parameter overriding the forced update default 'accept action'</param>
    public void DisplayForcedUpdatePopup(Action acceptCallback = null)
    {
        SetPopupData(PopupType.Notification, () =>
        {
            var updateUrl = Application.platform == RuntimePlatform.Android ?
                "https://play.google.com/store/apps/details?id=ANDROID_APP_ID_PLACEHOLDER" : "https://itunes.apple.com/app/sacred-legends/idIOS_APP_ID_PLACEHOLDER";

            Application.OpenURL(updateUrl);

            if (acceptCallback != null)
                acceptCallback();
        }, null);

        DisplayPopup(PopupType.Notification, () =>
        {
            if (m_notificationPopupUiScene == null)
            {
                return;
            }

            m_root.AudioManager.PlayFromAsset("Sfx_UI_Notification");

            m_notificationPopupUiScene.SetNotificationText(DIContainer.LocaService.Initialized ? DIContainer.LocaService.Tr("popup_notification_dsc_forced_update") : "Good news! A new version of the game is available");

            var confirmButtonText = DIContainer.LocaService.Initialized ? DIContainer.LocaService.Tr("popup_notification_btn_forced_update") : "Update";
            m_notificationPopupUiScene.SetButtonText(confirmButtonText);
            m_notificationPopupUiScene.ToggleAcceptButton(true);
            m_notificationPopupUiScene.ToggleCloseButton(false);
        }, false);
    }

    /// <summary>
    /// Displays a localized confirmation popup, whose texts are overwritten at runtime without localization, with given accept and decline callbacks.
    /// </summary>
    /// <param name="localizedHeader">The localized header.</param>
    /// <param name="localizedContent">The localized content.</param>
    /// <param name="acceptCallback">Action, which is executed when OK was pressed.</param>
    /// <param name="declineCallback">Action, which is executed when DECLINE was pressed.</param>
    /// <param name="switchToPopup">A switch, which let's the new popup replace the current with pushing this new popup</param>
    public void DisplayConfirmationPopup(string localizedHeader, string localizedContent, Action acceptCallback = null, Action declineCallback = null, bool switchToPopup = false, bool keepOverlay = false)
    {
        SetPopupData(PopupType.Confirmation, acceptCallback, declineCallback, keepOverlay);

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.Confirmation, () =>
        {
			
            if (m_confirmationPopupUiScene == null)
            {
                return;
            }

            m_root.AudioManager.PlayFromAsset("Sfx_UI_Notification");
            m_confirmationPopupUiScene.SetPopupText(localizedHeader, localizedContent);
        }, switchToPopup);
    }

    /// <summary>
    /// Displays a level-up-popup with a given level
    /// </summary>
    /// <param name="level">The level to display</param>
    /// <param name="isChampionLevel">A switch, whether the displayed level is a champion level (increased max-level) or not</param>
    /// <param name="switchToPopup">A switch, which let's the new popup replace the current with pushing this new popup</param>
    public void DisplayLevelUpPopup(int level, bool isChampionLevel, bool keepOverlay = false, Action declineCallback = null, bool switchToPopup = false)
	{
        SetPopupData(PopupType.LevelUp, null, declineCallback, keepOverlay);

	    // Initializes the popup contents, when the scene was loaded and attached by the root.
	    DisplayPopup(PopupType.LevelUp, () =>
	    {
	        if (m_levelUpPopupUiScene != null)
	        {
	            m_levelUpPopupUiScene.Initialize(level, isChampionLevel);
	        }
	    }, switchToPopup);
	}

    /// <summary>
    /// Displays the missing currency popup which shows you to redirect to a latest action UI Scene or to the nearest shop offer for a missing currency amount.
    /// If latestAction is null, we need to provide a sub ui scene on which the feature is called.
    /// </summary>
    /// <param name="price">Holds the inventory subtype and value</param>
    /// <param name="currentAmount">The capacity</param>
    /// <param name="lastUiScene">The name of the lastui scene</param>
    /// <param name="switchToPopup">A switch, which let's the new popup replace the current with pushing this new popup</param>
    /// <param name="acceptCallback">Action, which is executed when OK was pressed.</param>
    /// <param name="declineCallback">Action, which is executed when CLOSE was pressed.</param>
    public void DisplayMissingCurrencyPopup(KeyValuePair<InventorySubType, float> price, float currentAmount, string localizedOfferName, string lastUiScene, bool switchToPopup = false, Action<Action> onChangeUiToShopCallback = null, Action acceptCallback = null, Action declineCallback = null, bool keepOverlay = false)
    {
        SetPopupData(PopupType.MissingCurrency, acceptCallback, declineCallback, keepOverlay);

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.MissingCurrency, () =>
        {
            if (m_missingCurrencyPopupUiScene != null)
            {
                m_root.AudioManager.PlayFromAsset("Sfx_UI_Notification");
                m_missingCurrencyPopupUiScene.Initialize(price, currentAmount, localizedOfferName, lastUiScene, onChangeUiToShopCallback);
            }
        }, switchToPopup);
    }

    /// <summary>
    /// Displays the refresh-popup with a given refresh popup type
    /// </summary>
    /// <param name="refreshPopupType">Indicates which is the refresh type</param>
    /// <param name="menuStateThatCalled">Optional parameter that indicates the menu name that called the popup</param>
    /// <param name="acceptCallback">Action, which is executed when OK was pressed.</param>
    /// <param name="declineCallback">Action, which is executed when CLOSE was pressed.</param>
    /// <param name="switchToPopup">A switch, which let's the new popup replace the current with pushing this new popup</param>
    public void DisplayRefreshPopup(RefreshPopupUIScene.RefreshPopupType refreshPopupType, string menuStateThatCalled = "", Action acceptCallback = null, Action declineCallback = null, bool switchToPopup = false, bool keepOverlay = false)
    {
        SetPopupData(PopupType.Refresh, acceptCallback, declineCallback, keepOverlay);

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.Refresh, () =>
        {
            if (m_refreshPopupUiScene != null)
            {
                m_refreshPopupUiScene.Initialize(refreshPopupType, menuStateThatCalled);
            }
        }, switchToPopup);
    }

    /// <summary>
    /// Displays a revive popup and handles its countdown.
    /// </summary>
    public void DisplayRevivePopup(Action<InventoryDataPackage> reviveCallback, Action battleEndCallback, Action acceptCallback = null, Action declineCallback = null, bool keepOverlay = false)
    {
        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.Revive, () =>
        {
            if (m_revivePopupUiScene != null)
            {
                declineCallback += m_revivePopupUiScene.ClosePopup;
                SetPopupData(PopupType.Revive, acceptCallback, declineCallback, keepOverlay);
                m_revivePopupUiScene.Initialize(reviveCallback, battleEndCallback);

                // display popup is provided once game object is enabled.
                m_root.WaitForGameObjectEnabled(m_revivePopupUiScene.gameObject,() =>
                {
                    m_revivePopupUiScene.StartReviveCountdown();
                });
            }

        }, false);
    }

    /// <summary>
    /// Displays the rating popup which gives the user the opportunity to rate the game.
    /// </summary>
    /// <param name="acceptCallback">Action, which is executed when OK was pressed.</param>
    /// <param name="declineCallback">Action, which is executed when CLOSE was pressed.</param>
    /// <param name="checkValidityOfDisplay">Indicates whether the popup should display under certain conditions only or always</param>
    public void DisplayRatingPopup(Action acceptCallback = null, Action declineCallback = null, bool checkValidityOfDisplay = true, bool keepOverlay = false)
    {
        if (checkValidityOfDisplay && !m_root.Character.IsRatingPopupDisplayValid())
        {
            return;
        }

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.Rating, () =>
        {
            declineCallback += m_ratingPopupUiScene.IncrementRatingPopupDisplayCount;
            SetPopupData(PopupType.Rating, acceptCallback, declineCallback, keepOverlay);
            m_ratingPopupUiScene.Initialize();
        }, false);
    }

    /// <summary>
    /// Displays the daily login reward popup.
    /// </summary>
    /// <param name="dailyRewardNameId">Holds the string to display the daily reward (including its amount)</param>
    /// <param name="nextRewardToClaim">The id of the next available reward to claim</param>
    /// <param name="dayRemaining">the days remaining until the last daily reward is given</param>
    /// <param name="rewardClaimedToday">Indicates if the dalled reward popup has already claimed the daily reward of this day</param>
    public void DisplayDailyLoginPopup(string dailyRewardNameId, int nextRewardToClaim, int dayRemaining, bool rewardClaimedToday)
    {
        // Accept and decline callback is null, because that popup can't be closed by user input
        SetPopupData(PopupType.DailyLoginReward, null, null, false);

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.DailyLoginReward, () =>
        {
            if (m_dailyLoginRewardPopupUiScene == null)
            { 
                DebugLog.Error(GetType(), "Daly login reward popup not loaded!");
                return;
            }

            m_dailyLoginRewardPopupUiScene.Initialize(dailyRewardNameId, nextRewardToClaim, dayRemaining, rewardClaimedToday);
        }, false);
    }

    /// <summary>
    /// Displays the blitz battle reward popup.
    /// </summary>
    /// <param name="blitzBattleReward">Holds the list of inventory data of the reward items</param>
    /// <param name="staminaCost">The original stamina costs of the battle</param>
    /// <param name="blitzAmount">The amount of executed battles blitzed by auto battle </param>
    /// <param name="playerHadLevelUp">Indicates, if the player had a level-up by doing this battle</param>
    /// <param name="closeCallback">The callback to call on closing</param>
    public void DisplayBlitzBattleRewardPopup(List<InventoryData> blitzBattleReward, int staminaCost, int blitzAmount, bool playerHadLevelUp,
        Action closeCallback = null, bool keepOverlay = false)
    {
        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.Blitz, () =>
        {
            closeCallback += m_root.Registry.GetMonoBehaviour<ResourcesUIElement>().RefreshResourceBar;
            // Add level up popup to display after closing of this popup if player leveled up
            if (m_blitzBattleRewardPopupUiScene != null)
                closeCallback += m_blitzBattleRewardPopupUiScene.DisplayLevelPopup;
            SetPopupData(PopupType.Blitz, null, closeCallback, keepOverlay);

            if (m_blitzBattleRewardPopupUiScene != null)
            {
                m_blitzBattleRewardPopupUiScene.InitializeBlitzBattle(blitzBattleReward, staminaCost, blitzAmount, playerHadLevelUp);
            }
        }, false);
    }

    /// <summary>
    /// Displays the friend information popup for a given friend (stored in a friend bundle).
    /// </summary>
    public void DisplayFriendInfoPopup(FriendBundleData friendBundleData, Action<FriendBundleData> allyRemoveCallback)
    {
        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.FriendInfo, () =>
        {
            SetPopupData(PopupType.FriendInfo, null, m_friendInfoPopupUiScene != null ? (Action)m_friendInfoPopupUiScene.Close : null, false);

            if (m_friendInfoPopupUiScene != null)
            {
                m_friendInfoPopupUiScene.Initialize(friendBundleData, ScreenType.BattlePreparation, allyRemoveCallback);
            }

        }, false);
    }

    /// <summary>
    /// Displays the friend selection popup, where you can select one or up tu max allys of your Battle Ally Friend's collection.
    /// </summary>
    /// <param name="maxAllyAmount">Indicates the maximum ally amount selectable</param>
    /// <param name="selectedAllies">Holds the list of currently selected allies to prevent from double selection</param>
    /// <param name="selectionCallback">The callback to call on selection finishing</param>
    public void DisplayAllySelectionPopup(int maxAllyAmount, List<FriendBundleData> selectedAllies,
        Action<List<FriendBundleData>> selectionCallback, bool keepOverlay = false)
    {
        SetPopupData(PopupType.AllySelection, null, null, keepOverlay);

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.AllySelection, () =>
        {
            if (m_allySelectionPopupUiScene != null)
            {
                m_allySelectionPopupUiScene.Initialize(maxAllyAmount, selectedAllies, selectionCallback);
            }
        }, false);
    }

    /// <summary>
    /// Displays incentive popup, if rules are met, which allows every user who doesn't have the app installed to gain a unique mailcard.
    /// </summary>
    public void DisplayIncentivePopup(bool isGameCenterFriend, bool hasInvited, Action CloseCallback = null, bool keepOverlay = false)
    {
        int incentivePopupVisible = DIContainer.StorageService.GetInt("HasDisplayedIncentivePopup", 0);

        // Checks if the popup should be displayed. Depends on state which we wrote earlier, if this gets executed twice.
        // If state == 2    -> game was properly uninstalled. Stop displaying popup completely. (occurs from incentive invitation)
        // If state == 1    -> app was already installed, while a possible invitation exist. Stop displaying popup if we are not from game center friends
        //                     (occurs a second time on successful authentication of game center player)
        if (incentivePopupVisible == 2 || (incentivePopupVisible == 1 && !isGameCenterFriend))
        {
            return;
        }

        SetPopupData(PopupType.Incentive, CloseCallback, CloseCallback, keepOverlay);

        // Initializes the popup contents, when the scene was loaded and attached by the root.
        DisplayPopup(PopupType.Incentive, () =>
        {
            m_incentivePopupUiScene.Initialize(isGameCenterFriend, hasInvited);
        }, false);
    }

    /// <summary>
    /// Displays a popup UI scene, which was registered into the service.
    /// </summary>
    /// <param name="popupTypeToDisplay">The popup type to display.</param>
    /// <param name="popupInitAction">Initializing lambda, which only gets triggered, if the scene is actually loaded.</param>
    /// <param name="switchToPopup">A switch, which let's the new popup replace the current with pushing this new popup</param>
    private void DisplayPopup(PopupType popupTypeToDisplay, Action popupInitAction, bool switchToPopup = false)
    {
        PopupData currentPopupData;
        if (m_popupUIScenes.TryGetValue(popupTypeToDisplay, out currentPopupData))
        {
            // If we want to, we switch from the current object to the next in the stack.
            if (switchToPopup)
            {
                m_uiRoot.SwitchUiState(currentPopupData.UiStateName, popupInitAction);
                ControllerContainer.UiStack.RemoveNextObjectFromStack();
            }
            else
            {
                m_uiRoot.AddUiState(currentPopupData.UiStateName, popupInitAction);
            }

            ControllerContainer.UiStack.AddPopupToStack(popupTypeToDisplay);
        }
    }

    /// <summary>
    /// Method to accept a popup action. Removes the current popup scene and invokes the accept callback function.
    /// </summary>
    /// <param name="popupType">The popup type, for which the confirm action is called.</param>
    public void OnAccept(PopupType popupType)
    {
        PopupData currentPopupData = null;
        if (m_popupUIScenes.TryGetValue(popupType, out currentPopupData) && currentPopupData != null)
        {
            m_uiRoot.RemoveUiState(currentPopupData.KeepOverlay);

            if (currentPopupData.AcceptCallback != null)
            {
                currentPopupData.AcceptCallback();
            }
        }
    }

    /// <summary>
    /// Method to decline a popup action. Removes the current popup scene and invokes the decline callback function.
    /// </summary>
    /// <param name="popupType">The popup type to decline, whose callback is invoked.</param>
    public void OnDecline(PopupType popupType)
    {
        PopupData currentPopupData = null;
        if (m_popupUIScenes.TryGetValue(popupType, out currentPopupData) && currentPopupData != null)
        {
            m_uiRoot.RemoveUiState(currentPopupData.KeepOverlay);

            if (currentPopupData.DeclineCallback != null)
            {
                currentPopupData.DeclineCallback();
            }
        }
    }

    /// <summary>
    /// Method to close a popup forced, without calling the decline/accept callbacks.
    /// </summary>
    /// <param name="popupType">The popup type to remove from scene.</param>
    public void ForceClosePopup(PopupType popupType)
    {
        PopupData currentPopupData = null;
        if (m_popupUIScenes.TryGetValue(popupType, out currentPopupData) && currentPopupData != null)
        {
            m_uiRoot.RemoveUiState(currentPopupData.KeepOverlay);
        }
    }

    /// <summary>
    /// Sets up the popup data of the provided popup type.
    /// </summary>
    /// <param name="popupType">The popup type to setup.</param>
    /// <param name="acceptCallback">The accept callback.</param>
    /// <param name="declineCallback">The decline callback.</param>
    private void SetPopupData(PopupType popupType, Action acceptCallback, Action declineCallback, bool keepOverlay = false)
    {
        if (m_popupUIScenes.ContainsKey(popupType))
        {
            m_popupUIScenes[popupType].AcceptCallback = acceptCallback;
            m_popupUIScenes[popupType].DeclineCallback = declineCallback;
            m_popupUIScenes[popupType].KeepOverlay = keepOverlay;
        }
    }

    public void ShowGenericServerErrorPopup(string locaDescIdent, Action tryAgainCallback)
    {
        DIContainer.PopupService.DisplayNotificationPopup(locaDescIdent,
            () =>
            {
                if (tryAgainCallback != null)
                    tryAgainCallback();
            }, null, false, null, false, "ui_notification_popup_try_again",
            "Cannot connect to server. Please try again later.", true, false, true, "Try again");
    }
}
