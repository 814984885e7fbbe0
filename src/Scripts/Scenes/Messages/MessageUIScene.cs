/*
 * Runs the messages screen, with two categories, Messages and Requests, each rendered by its own
 * MessageUIList. Initialize records the scene to return to and the category to show, then requests
 * content from the message controller. The fetch callback stores the list, removes read messages,
 * sets each category's notification marker and fills the current category's list. Once the screen
 * has been enabled, category toggles and animators are matched to the current category. Category
 * switches are ignored until the screen's add transition has finished.
 */
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Models;
using UnityEngine;

public class MessageUIScene : BaseUIScene
{
    [SerializeField]
    private List<MessageUICategory> m_messageUiCategories;
    [SerializeField]
    private MessageUIList m_messageCategoryScript;
    [SerializeField]
    private MessageUIList m_requestCategoryScript;

    private string m_lastSceneName;
    private MessageUiState m_currentMessageUiState;
    private List<MessageData> m_messageDatas;
    private bool m_areTogglesActive;

    protected override void Awake()
    {
        base.Awake();

        // Registers this scene so it can be fetched by type through the registry.
        m_root.Registry.AddMonoBehaviour(this);
    }

    protected override void Start()
    {
        base.Start();

        // m_areTogglesActive is true only between the end of the add transition and the end of the
        // remove transition, which gates GoToMessageCategory.
        m_uiChild.AddStarted.AddListener(VerifyUiStateWhenEnabled);
        m_uiChild.AddFinished.AddListener(() => { m_areTogglesActive = true; });
        m_uiChild.RemoveFinished.AddListener(() => { m_areTogglesActive = false; });
    }

    public void Initialize(MessageUiState messageUiState, string lastSceneName = null)
    {
        // A null or empty name keeps the earlier return scene, so re-initializing without one
        // still closes to the same place.
        if (!string.IsNullOrEmpty(lastSceneName))
        {
            m_lastSceneName = lastSceneName;
        }

        m_currentMessageUiState = messageUiState;

        FetchMessages();
    }

    private void FetchMessages()
    {
        // The spinner is shown only when UpdateContent returns true; OnMessagesFetchedCallback
        // hides it.
        if (ControllerContainer.MessageData.UpdateContent(OnMessagesFetchedCallback))
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }
    }

    private void OnMessagesFetchedCallback(List<MessageData> messages)
    {
        // The received list object itself is kept, so FilterOutAcceptedMessages later removes
        // entries from that same list.
        m_messageDatas = messages;

        DebugLog.Log(GetType(), string.Format("Fetched {0} messages.", messages != null ? messages.Count : 0));

        m_root.HideLoadingSpinner();
        RefreshNotificationMarkers();
        InitializeCurrentCategory();
    }

    public void RefreshNotificationMarkers()
    {
        FilterOutAcceptedMessages();

        // Every category value is checked, so a marker reflects its category's unread messages
        // after each refresh.
        foreach (MessageUiState enumValue in System.Enum.GetValues(typeof(MessageUiState)))
        {
            MessageUiState category = enumValue;
            MessageUICategory uiCategory = m_messageUiCategories.Find((messageUiCategory) => messageUiCategory.m_MessageUiState == category);

            if (uiCategory == null || uiCategory.NotificationObject == null)
            {
                continue;
            }

            List<MessageData> messageDatas = GetMessageListForCategory(category);
            // The marker shows when the category has at least one unread message; a null message
            // list hides it.
            bool showNotificationMarker = messageDatas != null && messageDatas.Count > 0;
            uiCategory.NotificationObject.SetActive(showNotificationMarker);
        }
    }

    private void InitializeCurrentCategory()
    {
        List<MessageData> messageDatas = GetMessageListForCategory(m_currentMessageUiState);

        // Only Messages and Requests have lists; any other state is logged and nothing is shown.
        switch (m_currentMessageUiState)
        {
            case MessageUiState.Messages:
                if (m_messageCategoryScript != null)
                {
                    m_messageCategoryScript.Initialize(messageDatas, m_currentMessageUiState);
                }
                break;
            case MessageUiState.Requests:
                if (m_requestCategoryScript != null)
                {
                    m_requestCategoryScript.Initialize(messageDatas, m_currentMessageUiState);
                }
                break;
            default:
                DebugLog.Error(GetType(), "Unhandled ui state: " + m_currentMessageUiState);
                break;
        }
    }

    private List<MessageData> GetMessageListForCategory(MessageUiState category)
    {
        // A category other than the two handled here keeps an empty type list and so matches no
        // message.
        List<int> messageTypes = new List<int>();

        switch (category)
        {
            case MessageUiState.Messages:
                // Example: a Gift or Achievement message is listed under Messages, and only
                // Request messages appear under Requests.
                messageTypes = new List<int>{ (int)MessageType.Message, (int)MessageType.Achievement, (int)MessageType.Gift, (int)MessageType.Questmasterholiday};
                break;
            case MessageUiState.Requests:
                messageTypes = new List<int>{ (int)MessageType.Request };
                break;
        }

        // Before the first fetch there is no data, so callers receive null instead of an empty
        // list.
        if (m_messageDatas == null)
        {
            return null;
        }

        return m_messageDatas.FindAll(messageData => messageTypes.Contains(messageData.Type));
    }

    private void FilterOutAcceptedMessages()
    {
        if (m_messageDatas == null || m_messageDatas.Count == 0)
        {
            return;
        }

        // Walking backwards keeps the indices not yet visited valid while read messages are
        // removed.
        for (int messageIndex = m_messageDatas.Count - 1; messageIndex >= 0; messageIndex--)
        {
            if (m_messageDatas[messageIndex].IsRead)
            {
                m_messageDatas.RemoveAt(messageIndex);
            }
        }
    }

    private void VerifyUiStateWhenEnabled()
    {
        // The toggles and animators are set only after the GameObject is enabled.
        m_root.WaitForGameObjectEnabled(gameObject, StartUiStateVerification);
    }

    private void StartUiStateVerification()
    {
        foreach (MessageUICategory messageUiCategory in m_messageUiCategories)
        {
            if (messageUiCategory.CategoryToggle != null)
            {
                messageUiCategory.CategoryToggle.isOn = messageUiCategory.m_MessageUiState == m_currentMessageUiState;
            }
        }

        MessageUICategory currentMessageUiCategory = m_messageUiCategories.Find((messageUiCategory) => messageUiCategory.m_MessageUiState == m_currentMessageUiState);

        // Show is triggered only when the animator is not already showing, so it does not replay.
        if (currentMessageUiCategory != null && currentMessageUiCategory.CategoryAnimator != null && !currentMessageUiCategory.CategoryAnimator.GetBool("Show"))
        {
            currentMessageUiCategory.CategoryAnimator.SetTrigger("Show");
        }
    }

    public void GoToMessageCategory(int messageUiStateId)
    {
        // Switches are ignored while the screen is not fully added, so a transition cannot be
        // interrupted.
        if (!m_areTogglesActive)
        {
            return;
        }

        MessageUiState messageUiState = (MessageUiState) messageUiStateId;

        if (m_currentMessageUiState == messageUiState)
        {
            return;
        }

        // Messages accepted in the previous category are dropped before the new category's list is
        // built.
        FilterOutAcceptedMessages();

        // The old category is looked up before m_currentMessageUiState changes, so Hide goes to
        // the outgoing animator and Show to the incoming one.
        MessageUICategory currentMessageUiCategory = m_messageUiCategories.Find((messageUiCategory) => messageUiCategory.m_MessageUiState == m_currentMessageUiState);
        if (currentMessageUiCategory != null && currentMessageUiCategory.CategoryAnimator != null)
        {
            currentMessageUiCategory.CategoryAnimator.SetTrigger("Hide");
        }

        m_currentMessageUiState = messageUiState;
        InitializeCurrentCategory();

        MessageUICategory newMessageUiCategory = m_messageUiCategories.Find((messageUiCategory) => messageUiCategory.m_MessageUiState == m_currentMessageUiState);
        if (newMessageUiCategory != null && newMessageUiCategory.CategoryAnimator != null)
        {
            newMessageUiCategory.CategoryAnimator.SetTrigger("Show");
        }
    }

    public void CloseMessageUi()
    {
        // Returns to the scene stored by Initialize; this stays null if no name was ever passed.
        m_uiRoot.SwitchUiState(m_lastSceneName);
    }

    [System.Serializable]
    private class MessageUICategory
    {
        public MessageUiState m_MessageUiState;
        public Animator CategoryAnimator;
        public AnimatedToggle CategoryToggle;
        public GameObject NotificationObject;
    }
}
