/*
 * Shows the player's accepted allies as a list of blinds and drives the ask-for-stamina and
 * send-gifts-to-all buttons. Initialize fetches the accepted friendlist and copies it into
 * m_friendDataCollections. It then refreshes both buttons and the ally counter, and rebuilds the
 * blinds one frame later. The account-id-to-blind map is shared by the removal callback and the
 * gift flow, which re-initializes every tracked blind after a send. Button state and tab badges
 * are refreshed through FriendlistUIScene, which must already be registered in the Root registry.
 */
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Friend;
using SAC.Shared.Models;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Chimera.UI;


public class FriendlistUICategoryAllies : CategorizedBaseUISceneTab
{
    #region Variables

    [SerializeField]
    private GameObject m_listElementPrefab;

    [SerializeField]
    private GameObject m_listEmptyPrefab;

    [SerializeField]
    private Transform m_listElementContainer;

    [SerializeField]
    private AnimatedButton m_btnAskForStamina;

    [SerializeField]
    private AnimatedButton m_btnSendKeys;

    [SerializeField]
    private TextMeshProUGUI m_txtAllyAmount;

    // Internal
    private List<FriendBundleData> m_friendDataCollections = new List<FriendBundleData>();
    /// <summary>
    /// Built anew on every rebuild and null until the first one; holds at most one blind per
    /// account id, the first one created.
    /// </summary>
    private Dictionary<string, FriendlistBlind> m_friendBlindInstances;

    #endregion

    #region Properties

    private Root m_root
    {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null; }
    }

	private FriendlistUIScene m_friendlistUIScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<FriendlistUIScene>();
        }
    }

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Registers this tab in the Root registry so other code can look it up by type; OnDestroy
    /// removes it again.
    /// </summary>
    private void Awake()
    {
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour<FriendlistUICategoryAllies>(this);
        }
    }

    private void OnDestroy()
    {
        if (m_root != null)
        {
            m_root.Registry.RemoveMonoBehaviour<FriendlistUICategoryAllies>();
        }
    }

    #endregion

    #region BaseUIScene Methods

    public override void Initialize(object[] additionalArgs)
    {
        // The call's return value decides whether the spinner is shown, and the callback hides it
        // once data is in. A null friendlist becomes an empty list.
        bool showSpinner = ControllerContainer.FriendData.GetAcceptedFriendlist(delegate(Dictionary<string, FriendBundleData> friendlist)
        {
            m_friendDataCollections = (friendlist == null) ? new List<FriendBundleData>() : new List<FriendBundleData>(friendlist.Values);

            RefreshSendAllGiftsButton();
            RefreshAskForStaminaButton();
            RefreshAlliesText();

			// The blinds are built one frame later via CallDelayed, after the counts and buttons
			// are already set.
			m_root.CallDelayed(new WaitForEndOfFrame(), InitializeFriendBlinds);

			m_root.HideLoadingSpinner();
        });
        if(showSpinner) 
		{
			m_uiRoot.ShowUIElement("Element_LoadingSpinner");
		}
    }

    private void InitializeFriendBlinds()
    {
        if (m_listElementPrefab == null || m_listElementContainer == null || m_listEmptyPrefab == null)
        {
            return;
        }

        m_friendBlindInstances = new Dictionary<string, FriendlistBlind>();

        List<GameObject> instancesToDestroy = new List<GameObject>();
        // Every existing child is gathered first and only then destroyed, so the destroy calls
        // don't run while the container's children are being enumerated.
        foreach (Transform childT in m_listElementContainer)
        {
            instancesToDestroy.Add(childT.gameObject);
        }
        for (int index = 0; index < instancesToDestroy.Count; index++)
        {
            m_root.ReparentAndDestroy(instancesToDestroy[index]);
        }

        if (m_friendDataCollections.Count == 0)
        {
            GameObject instance = GameObject.Instantiate(m_listEmptyPrefab);
            instance.transform.SetParent(m_listElementContainer);
            // SetParent keeps world scale by default, so local scale is reset to one to match the
            // container.
            instance.transform.localScale = Vector3.one;
        }
        else
        {
            foreach (FriendBundleData data in m_friendDataCollections)
            {
                GameObject instance = GameObject.Instantiate(m_listElementPrefab);
                instance.transform.SetParent(m_listElementContainer);
                instance.transform.localScale = Vector3.one;

                FriendlistBlind blind = instance.GetComponent<FriendlistBlind>();
                // Instances without a FriendlistBlind stay in the container but are neither
                // initialized nor tracked.
                if (blind == null)
                {
                    continue;
                }

                blind.InitializeInFriendlist(data, OnAllyRemoved);

                // When two bundles share an account id, both rows are shown, but only the first
                // blind is kept in the map.
                if (!m_friendBlindInstances.ContainsKey(data.CharacterBundle.AccountId))
                {
                    m_friendBlindInstances.Add(data.CharacterBundle.AccountId, blind);
                }
            }

            ControllerContainer.SocialData.UpdateAchievementServiceAvatars();
        }
    }

    /// <summary>
    /// Called by a blind when its ally is removed. It drops the blind from the map so later gift
    /// refreshes skip it, then re-evaluates the send button.
    /// </summary>
    private void OnAllyRemoved(FriendBundleData friendData)
    {
        if (friendData == null || m_friendBlindInstances == null)
        {
            return;
        }

        m_friendBlindInstances.Remove(friendData.CharacterBundle.AccountId);

        RefreshSendAllGiftsButton();
    }

    public void OnAskForStaminaPressed()
    {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        DIContainer.SACWebClient.AskStamina(delegate(AskStaminaResponseDto response)
        {
            // The request time is taken from the timing service only once the response arrives;
            // then the button and the tab badges are refreshed.
            ControllerContainer.Account.SocialRequestData.LastAskStaminaTimestamp = DIContainer.TimingService.GetCurrentTimestamp();

            RefreshAskForStaminaButton();

			m_friendlistUIScene.UpdateCategoryNotifications();

			m_root.HideLoadingSpinner();
        });
    }

    public void OnSendGiftsToAllPressed()
    {
        long currentTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
        // Stays 0 when the SendResourcesTimeout balancing entry is missing, which makes every
        // friend whose last send is not in the future giftable.
        int sendResourcesTimeout = 0;
        GlobalBalancingData balancingData = null;
        if (DIContainer.BalancingProvider.TryGetBalancingData<GlobalBalancingData>("SendResourcesTimeout", out balancingData))
        {
            sendResourcesTimeout = (int)balancingData.NumberValue;
        }

        // A friend is giftable once its timeout has passed: with a timeout of 3600 and
        // LastKeySendTimestamp 1000, it qualifies at current time 4600 or later.
        List<FriendBundleData> giftableFriends = m_friendDataCollections.FindAll(friendDataCollection => {
            return friendDataCollection.LastKeySendTimestamp + sendResourcesTimeout <= currentTimestamp;
        });

        List<string> giftableAccountIds = new List<string>();
        foreach (FriendBundleData data in giftableFriends)
        {
            giftableAccountIds.Add(data.CharacterBundle.AccountId);
        }

        // With nothing to send, only the button state is refreshed; no request is made and no
        // spinner is shown.
        if (giftableAccountIds.Count == 0)
        {
            RefreshSendAllGiftsButton();
            return;
        }

        if (m_uiRoot != null)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }

        DIContainer.SACWebClient.SendResources(delegate(SendResourcesResponseDto response)
        {
            // After the server answers, each gifted friend gets the current time as its last send,
            // which starts its timeout again.
            foreach (var cr in giftableFriends)
            {
                cr.LastKeySendTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
            }
            // Every tracked blind is re-initialized, not only the gifted ones, and OnGiftSent is
            // raised once per non-null blind.
            foreach (var blind in m_friendBlindInstances.Values)
            {
                if (blind == null)
                {
                    continue;
                }

                blind.InitializeGiftingStuff();

                if(ControllerContainer.EventRegistry.OnGiftSent != null)
                {
                    ControllerContainer.EventRegistry.OnGiftSent();
                }
            }

            RefreshSendAllGiftsButton();

            if (m_uiRoot != null)
            {
                m_root.HideLoadingSpinner();
            }
        }, giftableAccountIds);
    }

    public void RefreshSendAllGiftsButton()
    {
        // The send button's state comes from FriendData.CanSendKeys, not from the local list; the
        // tab badges are updated along with it.
        m_btnSendKeys.interactable = ControllerContainer.FriendData.CanSendKeys();

        m_friendlistUIScene.UpdateCategoryNotifications();
    }

    public void RefreshAskForStaminaButton()
    {
        bool canRequestStamina = false;
        // With no allies the button stays disabled whatever CanRequestStamina says.
        if (m_friendDataCollections != null && m_friendDataCollections.Count > 0)
        {
            canRequestStamina = ControllerContainer.FriendData.CanRequestStamina();

        }

        m_btnAskForStamina.interactable = canRequestStamina;
    }

    private void RefreshAlliesText()
    {
        GlobalBalancingData balancingData = null;
        if (m_txtAllyAmount != null && DIContainer.BalancingProvider.TryGetBalancingData<GlobalBalancingData>("MaxFriends", out balancingData))
        {
            // The localized template gets the ally count as argument 0 and MaxFriends as argument
            // 1, e.g. 12 and 50. Nothing is written when the entry or the text field is missing.
            m_txtAllyAmount.text = string.Format(DIContainer.LocaService.Tr("txt_friendlist_allies_amount"), m_friendDataCollections.Count, balancingData.NumberValue);
        }
    }
    #endregion
}
