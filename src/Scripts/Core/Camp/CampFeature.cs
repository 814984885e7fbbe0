/*
 * Places a camp UI button over a 3D camp model and opens that model's feature when it is pressed.
 * Each time the camp UI state starts, the label, locked text and model transform are set up. Every
 * LateUpdate moves the button to the model's projected screen position and makes it
 * non-interactable while the camp camera is dragged. Pressing an unlocked feature sets the
 * loader's feature-loading flag, starts the camp access animation and, after a delay, runs the
 * Show method for the feature type. Those methods initialize the target UI scene, for most types
 * push a close action onto the UI stack, switch the UI state and clear the loading flag.
 */
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using SacGame;

/// <summary>
/// Reads unlock, attention and navigation data from the shared controllers and Root, and relies on
/// scenes found through the Root registry; any of those scenes may be absent, so most paths check
/// for null before use.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(AnimatedButton))]
public class CampFeature : MonoBehaviour
{
    /// <summary>
    /// Selects which unlock entry, model transform, attention check and destination screen this
    /// button uses.
    /// </summary>
    [SerializeField]
    private FeatureType m_featureType;

    /// <summary>
    /// Localization key used for the button label and as the first value passed to the
    /// locked-feature popup.
    /// </summary>
    [SerializeField]
    private string m_featureNameLocaIdent;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_featureLabelText;

    [SerializeField]
    private GameObject m_attentionMarker;

    /// <summary>
    /// Seconds the coroutine waits after a press before switching screens, giving the camp access
    /// animation time to play.
    /// </summary>
    [SerializeField]
    private float m_featureSwitchAfter;

    /// <summary>
    /// Its reference resolution height converts screen pixels into canvas units in UpdatePosition.
    /// </summary>
    [SerializeField]
    private CanvasScaler m_canvasScaler;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_featureLockedText;

    [SerializeField]
    private Animator m_lockedStateAnimator;

    /// <summary>
    /// Public so other code can freeze the button; when false, UpdatePosition skips both the drag
    /// handling and the repositioning.
    /// </summary>
    public bool m_UpdatePosition = true;

    /// <summary>
    /// Set only in IntializeFeatureLabel, so it stays null and the button is not moved until the
    /// camp state has started once.
    /// </summary>
    private Transform m_campFeatureModelTransform;

    private AnimatedButton m_featureAccessButton;

    /// <summary>
    /// Fetched lazily from the camp scene in UpdatePosition and kept once found.
    /// </summary>
    private Camera m_camera3D;

    /// <summary>
    /// Timestamp of the last locked/attention refresh, used with the interval below to throttle
    /// UpdateFeatureLabelState.
    /// </summary>
    private long m_lastAutoLabelUpdateTime;

    /// <summary>
    /// Minimum gap, in the timing service's timestamp units, between two label refreshes.
    /// </summary>
    private long m_autoLabelUpdateIntervall = 3;

    private RectTransform m_rectTransform
    {
        get { return transform as RectTransform; }
    }

    private Root m_root
    {
        get { return Root.Instance; }
    }

    /// <summary>
    /// This lookup and the ones below run the registry query on every access and return null when
    /// Root.Instance is missing or the scene is not registered.
    /// </summary>
    private Chimera.UI.UIRoot m_uiRoot
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>() : null; }
    }

    private Camp m_campScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<Camp>() : null; }
    }

    private CampUIScene m_campUIScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<CampUIScene>() : null; }
    }

    private LoadingUIScene m_loadingUiScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<LoadingUIScene>() : null; }
    }

    private GachaUIScene m_gachaUIScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<GachaUIScene>() : null; }
    }

    private ShopUIScene m_shopUIScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<ShopUIScene>() : null; }
    }

    private UpgradeUIScene m_upgradeUIScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<UpgradeUIScene>() : null; }
    }

    private CharacterUIScene m_characterUIScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<CharacterUIScene>() : null; }
    }

    private WorldMapUIScene m_worldMapUiScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<WorldMapUIScene>() : null; }
    }

    private PvPUIScene m_pvpUiScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<PvPUIScene>() : null; }
    }

    private LeaderboardUIScene m_leaderboardUiScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<LeaderboardUIScene>() : null; }
    }

    private FriendlistUIScene m_friendsUiScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<FriendlistUIScene>() : null; }
    }

    private HarvestUIScene m_harvestUiScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<HarvestUIScene>() : null; }
    }

    private MessageUIScene m_messageUiScene
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<MessageUIScene>() : null; }
    }

    /// <summary>
    /// Cached once; the RequireComponent attribute ensures an AnimatedButton exists on this object.
    /// </summary>
    private void Awake()
    {
        m_featureAccessButton = GetComponent<AnimatedButton>();
    }

    private void Start()
    {
        // The label data is refreshed only when a UI state change starts, not on a timer.
        m_uiRoot.StateChangeStarted.AddListener(IntializeFeatureLabel);
    }

    private void LateUpdate()
    {
        UpdatePosition();
        // Only these two types are polled every frame, so their markers can change while the camp
        // stays open; the other types refresh only when the camp state starts.
        if (m_featureType == FeatureType.Messages || m_featureType == FeatureType.Friends)
        {
            UpdateFeatureLabelState();
        }
    }

    private void OnDestroy()
    {
        // The UI root may already be gone during teardown, so the listener is removed only when it
        // can still be reached.
        if (m_uiRoot != null)
        {
            m_uiRoot.StateChangeStarted.RemoveListener(IntializeFeatureLabel);
        }
    }

    private void IntializeFeatureLabel(string nextState)
    {
        // Every other state is ignored; the setup runs again each time the camp state starts, not
        // just once.
        if (nextState == "Menu_Camp")
        {
            if (m_campUIScene != null && m_campScene != null)
            {
                m_featureLabelText.text = DIContainer.LocaService.Tr(m_featureNameLocaIdent);
                m_campFeatureModelTransform = m_campScene.GetFeatureModelTransform(m_featureType);
                // An unlock level of 0 or less gives an empty locked text; a level of 5 fills the
                // localized level format with 5.
                m_featureLockedText.text = m_root.Unlocks.GetFeatureUnlockLevel(m_featureType) > 0
                ? string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_root.Unlocks.GetFeatureUnlockLevel(m_featureType))
                : string.Empty;
                // UpdatePosition follows so the button sits on the model right away instead of on
                // the next frame; the label refresh itself may still be skipped by the throttle.
                UpdateFeatureLabelState();
                UpdatePosition();
            }
        }
    }

    /// <summary>
    /// Decides whether the attention marker may show; Worldmap, Dungeon, Leaderboard and any type
    /// without a case always return false.
    /// </summary>
    private bool ActiveAttentionDataAvailable()
    {
        switch (m_featureType)
        {
            case FeatureType.Worldmap:
                return false;

            case FeatureType.Upgrade:
                return ControllerContainer.InventoryData.HasCharacterEvolvableItems()
                || ControllerContainer.InventoryData.HasCharacterEnhancableItems()
                || ControllerContainer.InventoryData.HasCharacterForgeableItems();

            case FeatureType.Gacha:
                return ControllerContainer.GachaData.AreFreeTriesAvailable();

            case FeatureType.Messages:
                return ControllerContainer.MessageData.IsNewMessageContentAvailable();

            case FeatureType.Pvp:
                // Passes the character's current PvP reward points to the unclaimed-reward check.
                return ControllerContainer.PvPData.IsUnclaimedRewardAvailable(m_root.Character.GetFullCharacterData().CharacterStatsData.PvpRewardPoints);

            case FeatureType.Dungeon:
                return false;

            case FeatureType.Shop:
                return ControllerContainer.ShopData.HasShopUnwitnessedSaleOffers();

            case FeatureType.Leaderboard:
                return false;

            case FeatureType.Expedition:
                return ControllerContainer.Harvest.IsExpeditionClaimable();

            case FeatureType.Friends:
                // Any one of incoming requests, sendable keys or requestable stamina is enough to
                // raise the marker.
                return ControllerContainer.FriendData.HasIncomingRequests() || ControllerContainer.FriendData.CanSendKeys() || ControllerContainer.FriendData.CanRequestStamina();

            default:
                return false;
        }
    }

    private void UpdateFeatureLabelState()
    {
        // With an interval of 3, a refresh at timestamp 100 makes calls at 101 and 102 return
        // early, and the call at 103 refreshes again.
        if (DIContainer.TimingService.GetCurrentTimestamp() - m_lastAutoLabelUpdateTime < m_autoLabelUpdateIntervall)
        {
            return;
        }

        // The timestamp is stored before the checks, so the next refresh is throttled even if this
        // one changes nothing.
        m_lastAutoLabelUpdateTime = DIContainer.TimingService.GetCurrentTimestamp();

        var isLocked = !m_root.Unlocks.IsFeatureUnlocked(m_featureType);

        m_lockedStateAnimator.SetBool("Locked", isLocked);
        // A locked feature never shows the marker, even when attention data exists.
        m_attentionMarker.SetActive(isLocked == false && ActiveAttentionDataAvailable());
    }

    private void UpdatePosition()
    {
        if (m_UpdatePosition == false)
        {
            return;
        }

        if (m_campScene != null && m_campScene.CameraScrollCamp != null)
        {
            // Clears any pressed look the button kept when a drag starts over it; the next line
            // then keeps it non-interactable until the drag ends.
            if (m_campScene.CameraScrollCamp.IsDragging)
            {
                m_featureAccessButton.ResetPressedButtonState();
            }

            m_featureAccessButton.interactable = !m_campScene.CameraScrollCamp.IsDragging;
        }

        if (m_camera3D == null && m_campScene != null)
        {
            m_camera3D = m_campScene.CampCamera;
        }

        if (m_campFeatureModelTransform != null && m_camera3D != null)
        {
            // WorldToScreenPoint returns pixels, and scaling by referenceResolution.y /
            // Screen.height turns them into canvas units: with a reference height of 1080 on a
            // 2160-pixel screen, the point (800, 600) becomes (400, 300). The depth value is
            // dropped when the result is assigned to the 2D position.
            m_rectTransform.anchoredPosition = m_camera3D.WorldToScreenPoint(m_campFeatureModelTransform.position) * m_canvasScaler.referenceResolution.y / Screen.height;
        }
    }

    public void OnFeatureButtonPressed()
    {
        // Ignores presses while any feature is loading or the camera is being dragged, so only one
        // switch runs at a time.
        if (m_root.SACUiLoader.IsFeatureLoading == true || m_campScene.CameraScrollCamp.IsDragging)
        {
            return;
        }

        if (!m_root.Unlocks.IsFeatureUnlocked(m_featureType))
        {
            // An unlock level below 1 gets a generic notification; otherwise the popup is filled
            // with the feature name and the required level.
            if (m_root.Unlocks.GetFeatureUnlockLevel(m_featureType) < 1)
            {
                DIContainer.PopupService.DisplayNotificationPopup("txt_feature_not_implemented");
            }
            else
            {
                string[] pagingInfo = { DIContainer.LocaService.Tr(m_featureNameLocaIdent), m_root.Unlocks.GetFeatureUnlockLevel(m_featureType).ToString() };
                DIContainer.PopupService.DisplayNotificationPopup("ui_menu_featurelocked_txt_desc", null, null, false, pagingInfo);
            }

            return;
        }

        // Set before the delay; from here the Show method reached through the coroutine, or the
        // default branch, clears it again.
        m_root.SACUiLoader.SetFeatureLoading(true);

        if (m_campScene != null)
        {
            m_campScene.StartFeatureAccessAnimation(m_featureType);
        }

        StartCoroutine(SwitchToFeatureDelayed());
    }

    private IEnumerator SwitchToFeatureDelayed()
    {
        // The switch runs only after this wait; Unity stops the coroutine if this object is
        // disabled or destroyed first.
        yield return new WaitForSeconds(m_featureSwitchAfter);

        switch (m_featureType)
        {
            case FeatureType.Worldmap:
                ShowWorldMap();
                break;

            case FeatureType.Upgrade:
                ShowUpgradeScreen();
                break;

            case FeatureType.Gacha:
                ShowGachaScreen();
                break;

            case FeatureType.Messages:
                ShowMessageScreen();
                break;

            case FeatureType.Pvp:
                ShowPvPScreen();
                break;

            case FeatureType.Shop:
                ShowShop();
                break;

            case FeatureType.Inventory:
                ShowInventoryScreen();
                break;

            case FeatureType.Expedition:
                ShowExpeditionScreen();
                break;

            case FeatureType.Leaderboard:
                ShowLeaderboardScreen();
                break;

            case FeatureType.Friends:
                ShowFriendsScreen();
                break;

            // Dungeon goes through the generic loader switch, with parameters naming the next and
            // the previous UI states.
            case FeatureType.Dungeon:
                ShowFeature<DungeonUiScene>(new DungeonUiScene.DungeonUiSceneParameters
                {
                    NextUiScene = "Menu_Dungeon",
                    PreviousScene = "Menu_Camp",
                    IsLastStageFinished = false,
                });
                break;

            default:
                // Types without a screen here reset the flag, so later presses are accepted again.
                m_root.SACUiLoader.SetFeatureLoading(false);
                break;
        }
    }

    private void ShowFeature<TSceneType>(IUiSceneParameters parameters) where TSceneType : Chimera.UI.BaseUIScene
    {
        // Thin wrapper over the UI loader's generic scene switch, used by the Dungeon branch.
        m_root.SACUiLoader.SwitchUiScene<TSceneType>(parameters, true);
    }

    private void ShowLeaderboardScreen()
    {
        // This reason string must match the one removed in the callback or in the else branch
        // below.
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("ShowLeaderboardScreen");

        if (m_leaderboardUiScene != null)
        {
            if (m_uiRoot == null || m_leaderboardUiScene == null)
            {
                return;
            }
            // Opens on the Power view and names Menu_Camp as the return state; the switch
            // continues in OnLeaderboardUiInitializedCallback.
            m_leaderboardUiScene.Initialize(LeaderboardUiState.Power, OnLeaderboardUiInitializedCallback, "Menu_Camp");
        }
        else
        {
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("ShowLeaderboardScreen");
            m_root.SACUiLoader.SetFeatureLoading(false);
        }
    }

    private void OnLeaderboardUiInitializedCallback()
    {
        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("ShowLeaderboardScreen");
        // Registers the scene's close action, so going back from Menu_Leaderboards closes it.
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Leaderboards", m_leaderboardUiScene.CloseLeaderboardUI);
        m_root.SACUiLoader.SetFeatureLoading(false);
        // The loading screen is hidden once the state switch completes.
        m_uiRoot.SwitchUiState("Menu_Leaderboards", m_loadingUiScene.HideLoadingScreen);
    }

    private void ShowPvPScreen()
    {
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("ShowPvPScreen");
        // The PvP rank is refreshed before the scene is initialized, and the spinner reason stays
        // active across both steps.
        ControllerContainer.PvPData.UpdatePlayerPvPRank(
            () =>
            {
                if (m_pvpUiScene == null)
                {
                    ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("ShowPvPScreen");
                    m_root.SACUiLoader.SetFeatureLoading(false);
                    return;
                }

                // Continues in OnPvPUiInitializedCallback, which removes the spinner reason and
                // clears the loading flag.
                m_pvpUiScene.Initialize(PvPUiState.Arena, OnPvPUiInitializedCallback, "Menu_Camp");
            });
    }

    private void OnPvPUiInitializedCallback()
    {
        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("ShowPvPScreen");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_PvP", m_pvpUiScene.ClosePvPui);
        m_root.SACUiLoader.SetFeatureLoading(false);
        m_uiRoot.SwitchUiState("Menu_PvP");
    }

    public void ShowWorldMap()
    {
        // Only the second action is given: it switches the main UI state to WorldMap behind a
        // world map loading screen, and its nested callback finishes the switch.
        m_loadingUiScene.SetLoadingActions(
            null,
            () =>
            {
                m_root.SACUiLoader.SwitchUiMainState(
                    UIMainState.WorldMap,
                    () =>
                    {
                        // If either scene is missing when the main state is ready,
                        // OnWorldmapInitialized is skipped.
                        if (m_uiRoot != null && m_worldMapUiScene != null)
                        {
                            OnWorldmapInitialized();
                        }
                    },
                    false);
            },
            null,
            null,
            true,
            LoadingScreenType.Worldmap);
    }

    private void OnWorldmapInitialized()
    {
        // The map is initialized before its difficulty toggles are refreshed, so the toggles read
        // initialized data.
        m_worldMapUiScene.Initialize();
        m_worldMapUiScene.DifficultyToggles.RefreshToggles();
        ControllerContainer.UiStack.AddUiStateToStack("Menu_WorldMap", m_worldMapUiScene.GoBack);
        m_uiRoot.SwitchUiState("Menu_WorldMap", m_loadingUiScene.HideLoadingScreen);
        m_root.SACUiLoader.SetFeatureLoading(false);
    }

    private void ShowShop()
    {
        if (m_shopUIScene != null)
        {
            // Passes the current UI state, and SwitchUiToShop as the callback that receives
            // whether initialization succeeded.
            m_shopUIScene.Initialize(m_uiRoot.CurrentState, SwitchUiToShop, false);
        }
        else
        {
            m_root.SACUiLoader.SetFeatureLoading(false);
        }

        // The open event and LastSourceLink are recorded even when the shop scene is missing.
        DIContainer.GetAnalyticsSystem().LogEventWithParameters(
            "shop_open",
            DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(new Dictionary<string, string>
            {
                { "category_name", "category_overview" },
                { "source_link", "Camp_Feature" },
            }),
            false);
        ControllerContainer.ShopData.LastSourceLink = "Camp_Feature";
    }

    private void ShowFriendsScreen()
    {
        if (m_friendsUiScene != null)
        {
            // OnFriendScrennInitCallback switches to Menu_Friends once initialization calls back;
            // no close action is pushed for this screen.
            m_friendsUiScene.Initialize(OnFriendScrennInitCallback);
        }
        else
        {
            m_root.SACUiLoader.SetFeatureLoading(false);
        }
    }

    private void OnFriendScrennInitCallback()
    {
        m_uiRoot.SwitchUiState("Menu_Friends");
        m_root.SACUiLoader.SetFeatureLoading(false);
    }

    private void ShowInventoryScreen()
    {
        if (m_characterUIScene == null)
        {
            // Logs an error and clears the flag, so the button stays usable when the character
            // scene is not registered.
            DebugLog.Error(GetType(), "Character ui scene is not loaded!");
            m_root.SACUiLoader.SetFeatureLoading(false);
            return;
        }

        // Receives the current state before the switch, and its close action is pushed for back
        // navigation.
        m_characterUIScene.Initialize(m_uiRoot.CurrentState);
        m_uiRoot.SwitchUiState("Menu_Inventory");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Inventory", m_characterUIScene.CloseInventory);
        m_root.SACUiLoader.SetFeatureLoading(false);
    }

    private void SwitchUiToShop(bool shopWasInitializedSuccessfully)
    {
        // On failure a server error popup shows and the UI state is not switched; the flag is
        // cleared in both cases.
        if (shopWasInitializedSuccessfully)
        {
            m_uiRoot.SwitchUiState("Menu_Shop");
            ControllerContainer.UiStack.AddUiStateToStack("Menu_Shop", m_shopUIScene.CloseShopUi);
        }
        else
        {
            DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
        }

        m_root.SACUiLoader.SetFeatureLoading(false);
    }

    private void ShowUpgradeScreen()
    {
        // Initialization and the stack entry require the scene, while the state switch and the
        // flag reset run either way.
        if (m_upgradeUIScene != null)
        {
            m_upgradeUIScene.Initialize(UpgradeUIScene.Category.Enhance);
            ControllerContainer.UiStack.AddUiStateToStack("Menu_Upgrade", m_upgradeUIScene.CloseUpgradeUi);
        }

        m_uiRoot.SwitchUiState("Menu_Upgrade");
        m_root.SACUiLoader.SetFeatureLoading(false);
    }

    private void ShowGachaScreen()
    {
        // Without the loading scene none of the nested steps can run, so the flag is cleared and
        // the press ends here.
        if (m_loadingUiScene == null)
        {
            m_root.SACUiLoader.SetFeatureLoading(false);
            return;
        }

        // The second action switches the main state to Gacha, initializes the gacha scene, loads
        // the Gacha scene and then switches to Menu_Gacha, hiding the loading screen; the fourth
        // action pushes the close entry and clears the flag.
        m_loadingUiScene.SetLoadingActions(
            null,
            () =>
            {
                m_root.SACUiLoader.SwitchUiMainState(
                    UIMainState.Gacha,
                    () =>
                    {
                        m_gachaUIScene.Initialize();
                        m_root.SceneLoader.LoadScene(
                            "Gacha",
                            () =>
                            {
                                m_uiRoot.SwitchUiState("Menu_Gacha", m_loadingUiScene.HideLoadingScreen);
                            },
                            false
                            );
                    },
                    false);
            },
            null,
            () =>
            {
                // Going back closes the gacha UI and returns to Menu_Camp.
                ControllerContainer.UiStack.AddUiStateToStack("Menu_Gacha", () => { m_gachaUIScene.CloseGachaUI("Menu_Camp"); });
                m_root.SACUiLoader.SetFeatureLoading(false);
            },
            true,
            LoadingScreenType.Camp);
    }

    private void ShowExpeditionScreen()
    {
        // Names Menu_Camp as the return state; the callback pushes the close action, switches to
        // Menu_Expedition and clears the flag.
        m_harvestUiScene.Initialize("Menu_Camp", () =>
        {
            ControllerContainer.UiStack.AddUiStateToStack("HarvestUIScene", m_harvestUiScene.CloseHarvestUI);
            m_uiRoot.SwitchUiState("Menu_Expedition");
            m_root.SACUiLoader.SetFeatureLoading(false);
        }, null);
    }

    private void ShowMessageScreen()
    {
        // Initialization runs without a callback here, so the stack entry, the state switch and
        // the flag reset follow right away.
        m_messageUiScene.Initialize(MessageUiState.Messages, "Menu_Camp");
        ControllerContainer.UiStack.AddUiStateToStack("MessageUIScene", m_messageUiScene.CloseMessageUi);
        m_uiRoot.SwitchUiState("Menu_Messages");
        m_root.SACUiLoader.SetFeatureLoading(false);
    }
}
