/*
 * Shows incoming and outgoing friend requests in two containers and handles accepting, declining
 * and bulk removal. Initialize fetches incoming requests, then sent requests inside that callback,
 * updates the ally counter and builds the blinds at the end of the frame. Each blind reports back
 * through FriendBlindCallback, which sends the accept or decline to the server. On response it
 * updates FriendData, removes the row and refreshes the counts. Counts and empty displays always
 * read from FriendData, while the two local lists and the instance map track what is on screen.
 */
using Chimera.UI;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Friend;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendlistUICategoryRequests : CategorizedBaseUISceneTab
{
    #region Variables

    [SerializeField]
    private TextMeshProUGUI m_txtReceivedAmount;

    [SerializeField]
    private TextMeshProUGUI m_txtSentAmount;

    [SerializeField]
    private TextMeshProUGUI[] m_txtAllyAmount;

    [SerializeField]
    private GameObject m_pfbFriendRequestReceived;

    [SerializeField]
    private GameObject m_pfbFriendRequestSent;

    [SerializeField]
    private GameObject m_gmoNoReceivedRequestsDisplay;

    [SerializeField]
    private GameObject m_gmoNoSentRequestsDisplay;

    [SerializeField]
    private Transform m_trfReceivedRequestsContainer;

    [SerializeField]
    private Transform m_trfSentRequestsContainer;

    [SerializeField]
    private AnimatedButton m_btnAcceptAllReceived;

    [SerializeField]
    private AnimatedButton m_btnRemoveAllSent;

    private List<FriendBundleData> m_incomngRequests;
    private List<FriendBundleData> m_outgoingRequests;
    /// <summary>
    /// Maps each request bundle to its row so a single row can be destroyed after an accept or
    /// decline; rebuilt in InitializeBlinds.
    /// </summary>
    private Dictionary<FriendBundleData, GameObject> m_requestInstances;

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

    #region BaseUIScene Methods

    public override void Initialize(object[] additionalArgs)
    {
        // Sent requests are fetched only after incoming ones arrive, so both lists are set before
        // the blinds are built. The spinner appears only when the first call returns true.
        if (ControllerContainer.FriendData.GetIncomingFriendRequests(delegate(Dictionary<string, FriendBundleData> incomingRequests)
        {
            m_incomngRequests = (incomingRequests == null) ? new List<FriendBundleData>() : new List<FriendBundleData>(incomingRequests.Values);
            ControllerContainer.FriendData.GetSentFriendRequests(delegate(Dictionary<string, FriendBundleData> outgoingRequests)
            {
                m_outgoingRequests = (outgoingRequests == null) ? new List<FriendBundleData>() : new List<FriendBundleData>(outgoingRequests.Values);

                RefreshAlliesText(ControllerContainer.FriendData.GetFriendCount(FriendStatus.ACCEPTED));

                m_root.CallDelayed(new WaitForEndOfFrame(), delegate()
                    {
                        InitializeBlinds();

                        m_root.HideLoadingSpinner();
                    });
            });
        }))
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }
    }

    private void InitializeBlinds()
    {
        // Returns until both fetches have filled their lists.
        if (m_incomngRequests == null || m_outgoingRequests == null)
        {
            return;
        }

        // NOT_FRIENDS clears both containers.
        CleanupLists(FriendStatus.NOT_FRIENDS);

        m_requestInstances = new Dictionary<FriendBundleData, GameObject>();

        foreach (FriendBundleData data in m_incomngRequests)
        {
            CreateFriendBlindInstance(data);
        }

        foreach (FriendBundleData data in m_outgoingRequests)
        {
            CreateFriendBlindInstance(data);
        }

        ControllerContainer.SocialData.UpdateAchievementServiceAvatars();

        RefreshScreenInfos();
    }

    private void CreateFriendBlindInstance(FriendBundleData friendData)
    {
        // Only PENDING_FRIEND_RECEIVED goes to the received side; any other status gets the sent
        // prefab and container.
        bool isIncoming = friendData.FriendStatus == FriendStatus.PENDING_FRIEND_RECEIVED;
        GameObject instance = GameObject.Instantiate(isIncoming ? m_pfbFriendRequestReceived : m_pfbFriendRequestSent);
        if (instance == null)
        {
            return;
        }
        instance.transform.SetParent(isIncoming ? m_trfReceivedRequestsContainer : m_trfSentRequestsContainer);
        // Reset after SetParent, which keeps world scale by default.
        instance.transform.localScale = Vector3.one;

        FriendlistBlind blind = instance.GetComponent<FriendlistBlind>();
        if (blind == null)
        {
            return;
        }

        blind.InitializeInRequestList(friendData, FriendBlindCallback);

        if (!m_requestInstances.ContainsKey(friendData))
        {
            m_requestInstances.Add(friendData, instance);
        }
    }

    /// <summary>
    /// acceptValue true accepts and false declines. Either way the server call carries just this
    /// account id, and local state changes only in the response callback.
    /// </summary>
    private void FriendBlindCallback(FriendBundleData friendData, bool acceptValue)
    {
        if (m_uiRoot == null)
        {
            return;
        }
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        if (acceptValue)
        {
            DIContainer.SACWebClient.AcceptFriend(delegate(AcceptFriendResponseDto response)
            {
                m_root.HideLoadingSpinner();
                ControllerContainer.FriendData.AcceptFriendRequest(friendData);

                RemoveInstance(friendData);

                RefreshScreenInfos();

                // The notification update goes through CallDelayed instead of being called
                // directly.
                m_root.CallDelayed(null, m_friendlistUIScene.UpdateCategoryNotifications);
            }, new List<string> { friendData.CharacterBundle.AccountId });
        }
        else
        {
            DIContainer.SACWebClient.DeclineFriend(delegate(DeclineFriendResponseDto response)
            {
                m_root.HideLoadingSpinner();
                ControllerContainer.FriendData.DeclineFriendRequest(friendData);

                RemoveInstance(friendData);

                RefreshScreenInfos();

                m_root.CallDelayed(null, m_friendlistUIScene.UpdateCategoryNotifications);
            }, new List<string> { friendData.CharacterBundle.AccountId });
        }
    }

    private void RemoveInstance(FriendBundleData friendData)
    {
        GameObject instance;
        if (m_requestInstances.TryGetValue(friendData, out instance))
        {
            m_root.ReparentAndDestroy(instance);
            m_requestInstances.Remove(friendData);
        }

        // The bundle is removed from both lists because the caller does not say which side it came
        // from; removing it from the other list does nothing.
        m_incomngRequests.Remove(friendData);
        m_outgoingRequests.Remove(friendData);
    }

    private void RefreshScreenInfos()
    {
        // Counts come from FriendData, so after an accept or decline they reflect the model update
        // made just before.
        int receivedAmount = ControllerContainer.FriendData.GetFriendCount(FriendStatus.PENDING_FRIEND_RECEIVED);
        int sentAmount = ControllerContainer.FriendData.GetFriendCount(FriendStatus.PENDING_FRIEND_SENT);

        // A count of zero shows the empty display and disables the matching bulk button.
        m_gmoNoReceivedRequestsDisplay.SetActive(receivedAmount <= 0);
        m_gmoNoSentRequestsDisplay.SetActive(sentAmount <= 0);


        m_btnAcceptAllReceived.interactable = receivedAmount > 0;
        m_btnRemoveAllSent.interactable = sentAmount > 0;

        if (m_txtReceivedAmount != null)
        {
            m_txtReceivedAmount.text = string.Format(DIContainer.LocaService.Tr("txt_friendlist_received_amount"), receivedAmount);
        }

        if (m_txtSentAmount != null)
        {
            m_txtSentAmount.text = string.Format(DIContainer.LocaService.Tr("txt_friendlist_sent_amount"), sentAmount);
        }
    }

    private void CleanupLists(FriendStatus limitToType)
    {
        List<GameObject> instancesToDestroy = new List<GameObject>();

        if (limitToType == FriendStatus.PENDING_FRIEND_RECEIVED || limitToType == FriendStatus.NOT_FRIENDS)
        {
            // Stops at index 2, so the first two children of each container are kept and only the
            // rows after them are destroyed.
            for (int index = m_trfReceivedRequestsContainer.childCount - 1; index >= 2; index--)
            {
                instancesToDestroy.Add(m_trfReceivedRequestsContainer.GetChild(index).gameObject);
            }
        }

        if (limitToType == FriendStatus.PENDING_FRIEND_SENT || limitToType == FriendStatus.NOT_FRIENDS)
        {
            for (int index = m_trfSentRequestsContainer.childCount - 1; index >= 2; index--)
            {
                instancesToDestroy.Add(m_trfSentRequestsContainer.GetChild(index).gameObject);
            }
        }

        // Children are collected before any destroy, so the index loops run against an unchanged
        // child list.
        for (int index = 0; index < instancesToDestroy.Count; index++)
        {
            m_root.ReparentAndDestroy(instancesToDestroy[index]);
        }
    }

    private void RefreshAlliesText(int allyAmount)
    {
        GlobalBalancingData balancingData = null;
        // Skipped when there are no text fields or MaxFriends is missing. Otherwise each field
        // gets the count as argument 0 and MaxFriends as argument 1.
        if (m_txtAllyAmount != null && m_txtAllyAmount.Length > 0 && DIContainer.BalancingProvider.TryGetBalancingData<GlobalBalancingData>("MaxFriends", out balancingData))
        {
            foreach (TextMeshProUGUI txt in m_txtAllyAmount)
            {
                txt.text = string.Format(DIContainer.LocaService.Tr("txt_friendlist_allies_amount"), allyAmount, balancingData.NumberValue);
            }
        }
    }

    public void OnDeclineAllRequestsPressed()
    {
        // Nothing happens when there are no incoming requests; after removal the tab badges are
        // refreshed.
        if (m_incomngRequests.Count <= 0)
        {
            return;
        }

        RemoveRequests(FriendStatus.PENDING_FRIEND_RECEIVED);

        m_friendlistUIScene.UpdateCategoryNotifications();
    }

    public void OnRemoveAllRequestsPressed()
    {
        if (m_outgoingRequests.Count <= 0)
        {
            // Unlike the decline-all path, this one leaves the tab badges as they are.
            return;
        }

        RemoveRequests(FriendStatus.PENDING_FRIEND_SENT);
    }

    private void RemoveRequests(FriendStatus friendType)
    {
        // PENDING_FRIEND_RECEIVED selects the incoming requests; any other status selects the
        // outgoing ones.
        List<FriendBundleData> filteredList = friendType == FriendStatus.PENDING_FRIEND_RECEIVED ? m_incomngRequests : m_outgoingRequests;
        if (filteredList == null || filteredList.Count <= 0)
        {
            DebugLog.Error(this.GetType(), "Filtered list is null!");
            return;
        }

        List<string> accountids = new List<string>();
        foreach (FriendBundleData data in filteredList)
        {
            accountids.Add(data.CharacterBundle.AccountId);
            // The local model is updated for each request before the server is asked, and all ids
            // go out in one DeclineFriend call.
            ControllerContainer.FriendData.DeclineFriendRequest(data);
        }

        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        DIContainer.SACWebClient.DeclineFriend(delegate (DeclineFriendResponseDto response)
        {
            m_root.HideLoadingSpinner();
            // On response only the container of this type is cleared, then the counts and empty
            // displays refresh.
            CleanupLists(friendType);
            RefreshScreenInfos();
        }, accountids);
    }
    #endregion
}
