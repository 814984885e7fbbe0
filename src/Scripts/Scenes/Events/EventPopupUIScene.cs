/*
 * Shows a popup that lists events, with the selected event's dates, currency rewards, description
 * and buttons to go to the event or claim it. Init stores the parameters and, if they hold an
 * event list, fills the list, marks all events as witnessed and selects the first one; otherwise
 * the empty state is shown. List elements call back into SelectEvent, which redraws the detail
 * panel from the entry at that index. A claim sends a server request and then rebuilds the event
 * list from controller data. Dragging the camp camera is blocked while the popup shows, and the
 * list elements are destroyed when it is removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.DTO.Shop;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

public class EventPopupUIScene : BaseUIScene
{
    /// <summary>
    /// Parameters passed to Init; Events holds each event together with its status, in display
    /// order.
    /// </summary>
    public class EventUiSceneParameters : IUiSceneParameters
    {
        public string NextUiScene { get; set; }
        public List<KeyValuePair<EventData, EventController.EventStatusType>> Events { get; set; }
    }

    /// <summary>
    /// One reward slot in the inspector: the root toggled per reward, the amount text and the
    /// currency icon.
    /// </summary>
    [Serializable]
    public class EventReward
    {
        public GameObject m_RootGameObject;
        public TMPro.TextMeshProUGUI m_RewardText;
        public Image m_RewardImage;
    }

    /// <summary>
    /// Set by Init and read through m_events; every method that uses m_events needs Init to have
    /// stored non-null parameters first.
    /// </summary>
    private EventUiSceneParameters m_sceneParameters;

    /// <summary>
    /// Reads the list from the parameters, so when UpdateListElements replaces the list there, this
    /// property returns the new one.
    /// </summary>
    private List<KeyValuePair<EventData, EventController.EventStatusType>> m_events
    {
        get { return m_sceneParameters.Events; }
    }

    [SerializeField, Header("Descriptions")]
    private TMPro.TextMeshProUGUI m_titelText = null;
    [SerializeField]
    private GameObject m_eventListBox = null;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_eventTimeSpan = null;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_eventHeadline = null;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_eventDescription = null;
    [SerializeField, Header("Reward")]
    private GameObject m_currencyRewardRoot = null;
    [SerializeField]
    private List<EventReward> m_eventRewardList = null;
    [SerializeField]
    private Animator m_claimAnimator = null;
    [SerializeField]
    private GameObject m_eventListElementPrefab = null;
    [SerializeField]
    private ToggleGroup m_eventListElementToggleGroup = null;
    [SerializeField]
    private ScrollRect m_eventListElementScrollRect = null;
    [SerializeField, Header("Button")]
    private AnimatedButton m_goToButton = null;
    [SerializeField]
    private AnimatedButton m_claimButton = null;

    /// <summary>
    /// These look the component up in the registry on every access instead of caching it.
    /// </summary>
    private Camp m_camp { get { return m_root.Registry.GetMonoBehaviour<Camp>(); } }
    private ResourcesUIElement m_resourcesUiElement
    {
        get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
    }

    private LoadingUIScene m_loadingScreen
    {
        get { return m_root.Registry.GetMonoBehaviour<LoadingUIScene>(); }
    }

    /// <summary>
    /// The event shown in the detail panel; the go-to and claim handlers act on it.
    /// </summary>
    private KeyValuePair<EventData, EventController.EventStatusType> m_currentEventDataWithStatus;

    /// <summary>
    /// Elements created by FillEventList, in creation order; SelectEvent and UpdateListElements
    /// index it with the same number they use for m_events.
    /// </summary>
    private readonly List<EventListElement> m_listElements = new List<EventListElement>();

    protected override void Awake()
    {
        base.Awake();
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Camera drag is blocked while the popup is added and released in RemoveFinished below, so
        // the camp does not scroll under the popup.
        m_uiChild.AddStarted.AddListener(delegate
        {
            if (m_camp != null && m_camp.CameraScrollCamp != null)
            {
                m_camp.CameraScrollCamp.BlockedDrag = true;
            }
        });

        m_uiChild.RemoveFinished.AddListener(delegate
        {
            if (m_camp != null && m_camp.CameraScrollCamp != null)
            {
                m_camp.CameraScrollCamp.BlockedDrag = false;
            }
        });

        // Each removal destroys all list elements, so every Init has to build them again.
        m_uiChild.RemoveFinished.AddListener(ClearAllPrefabs);

        // The coroutine waits one frame before moving the list back to the top.
        m_uiChild.AddStarted.AddListener(delegate { StartCoroutine(ResetScrollRectPositioningNumerator()); });
    }

    /// <summary>
    /// A failed cast logs an error and leaves the popup unfilled.
    /// </summary>
    public override void Init(IUiSceneParameters initParameters)
    {
        m_sceneParameters = initParameters as EventUiSceneParameters;
        if (m_sceneParameters == null)
        {
            DebugLog.Error(GetType(), "UI scene parameters are null!");
            return;
        }
        // A null event list returns without showing the empty state either.
        if (m_sceneParameters.Events == null)
        {
            return;
        }
        Initialize();
    }

    public override void CloseUi()
    {
        m_uiRoot.RemoveUiState();
    }

    private void Initialize()
    {
        // The headline format receives the present time as argument {0}.
        var currentDate = DIContainer.TimingService.GetPresentTime();
        m_titelText.text = string.Format(DIContainer.LocaService.Tr("txt_events_headline"), currentDate);
        if (m_events != null && m_events.Count > 0)
        {
            // This check is already covered by the condition above.
            if (m_events != null)
            {
                FillEventList(m_events);
            }
            // The name id of every event, shown or not, is recorded as witnessed, and the
            // attention marker is refreshed afterwards.
            List<string> witnessedEventIdents = new List<string>();
            for (int i = 0; i < m_events.Count; i++)
            {
                witnessedEventIdents.Add(m_events[i].Key.EventBalancingData.NameId);
            }
            ControllerContainer.AttentionData.AddWitnessedIdents(AttentionDataType.LastWitnessedEvents, witnessedEventIdents);
            m_resourcesUiElement.UpdateEventAttentionMarker();
            // The first event is shown in the detail panel by default.
            SelectEvent(0);
        }
        else
        {
            ActivateEmptyState();
        }
    }

    /// <summary>
    /// Hides both buttons, the rewards and the time span, and puts the "no event" texts in the
    /// headline and description.
    /// </summary>
    private void ActivateEmptyState()
    {
        m_claimButton.gameObject.SetActive(false);
        m_goToButton.gameObject.SetActive(false);
        m_currencyRewardRoot.SetActive(false);
        m_eventTimeSpan.gameObject.SetActive(false);

        m_eventHeadline.text = DIContainer.LocaService.Tr("txt_event_noevent_headline");
        m_eventDescription.text = DIContainer.LocaService.Tr("txt_event_noevent_desc");
    }

    /// <summary>
    /// disables currency reward text gameobject if currencyRewardChestNameId is null or empty
    /// </summary>
    /// <param name="eventReward">target which shows event currency reward</param>
    /// <param name="currencyRewardChestNameId">nameId of chest for currency reward</param>
    private void InitializeCurrencyRewardDisplay(EventReward eventReward, string currencyRewardChestNameId)
    {
        var hasCurrency = !string.IsNullOrEmpty(currencyRewardChestNameId);
        // The slot's root is hidden when there is no chest id, so a slot never shows the amount of
        // an earlier event.
        eventReward.m_RootGameObject.SetActive(hasCurrency);
        if (hasCurrency)
        {
            // The amount comes from resolving the chest's loot for the player's current character
            // and inventory.
            var curencyChest = 
                DIContainer.LootService.GetLootFromChest(currencyRewardChestNameId, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted());
            if (curencyChest != null)
            {
                // For example, a loot value of 50 is shown as "+50".
                eventReward.m_RewardText.text = string.Format("+{0}", curencyChest.Value);
                ControllerContainer.ShopData.SetCurrencySprite(eventReward.m_RewardImage, curencyChest.InventorySubType);
            }
        }
    }

    private void FillEventList(List<KeyValuePair<EventData, EventController.EventStatusType>> events)
    {
        // Without a prefab, no list is built, and SelectEvent then skips highlighting.
        if (m_eventListElementPrefab == null)
        {
            //no elements required
            return;
        }
        // number counts only the events that got an element, and is passed to the element so it
        // can call SelectEvent with it.
        int number = 0;
        foreach (var pair in events)
        {
            bool isActive = pair.Key.IsActive;
            bool willBecomeActive = pair.Key.WillBecomeActive;

            // Events that are neither active nor going to become active get no list element.
            if (!isActive && !willBecomeActive)
            {
                continue;
            }

            var gameObject = Instantiate(m_eventListElementPrefab);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.SetParent(m_eventListBox.transform);
            gameObject.transform.localScale = Vector3.one;

            // An instance without an EventListElement component still counts toward number but is
            // not stored in m_listElements.
            var eventListElement = gameObject.GetComponent<EventListElement>();
            if (eventListElement != null)
            {
                eventListElement.Initialize(pair.Key, pair.Value, this, number, m_eventListElementToggleGroup);
                m_listElements.Add(eventListElement);
            }
            number++;
        }
    }

    private IEnumerator ResetScrollRectPositioningNumerator()
    {
        yield return null;
        // A normalized vertical position of 1 is the top of the ScrollRect.
        m_eventListElementScrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Destroys every list element through Root and empties the list, then forces a garbage
    /// collection and unloads assets that are no longer referenced.
    /// </summary>
    private void ClearAllPrefabs()
    {
        for (int i = 0; i < m_listElements.Count; i++)
        {
            Root.Instance.ReparentAndDestroy(m_listElements[i].gameObject);
            m_listElements[i] = null;
        }
        m_listElements.Clear();

        GC.Collect();
        Resources.UnloadUnusedAssets();
    }


    /// <summary>
    /// Called with an index into m_events; an index out of range, or an event with no balancing
    /// data, returns and leaves the panel as it was.
    /// </summary>
    public void SelectEvent(int eventNumber)
    {
        if (m_events == null || eventNumber < 0 || eventNumber >= m_events.Count)
        {
            return;
        }

        m_currentEventDataWithStatus = m_events[eventNumber];
        if (m_currentEventDataWithStatus.Key.EventBalancingData == null)
        {
            return;
        }

        m_eventTimeSpan.gameObject.SetActive(true);
        // One-day events show a single date: today if active, otherwise the next start.
        if (m_currentEventDataWithStatus.Key.RunningTimeInDays == 1)
        {
	        var oneDayFormat = DIContainer.LocaService.Tr("txt_event_time_span_one_day");
	        long timestamp = m_currentEventDataWithStatus.Key.IsActive
		        ? DIContainer.TimingService.GetCurrentTimestamp()
		        : m_currentEventDataWithStatus.Key.NextStartTimestamp;
            m_eventTimeSpan.text = string.Format(oneDayFormat, DIContainer.TimingHelper.TimeStampToDateTime(timestamp));
        }
        else
        {
            string timeSpanFormat = DIContainer.LocaService.Tr("txt_event_time_span");
            // An active event ends at now plus its remaining seconds; an inactive one uses its
            // EndTime timestamp.
            DateTime endTime = DIContainer.TimingHelper.TimeStampToDateTime(m_currentEventDataWithStatus.Key.IsActive
                ? (DIContainer.TimingService.GetCurrentTimestamp() +
                   (long) m_currentEventDataWithStatus.Key.TimeRemaining.TotalSeconds)
                : m_currentEventDataWithStatus.Key.EndTime);
            // An active event's start is counted back from its end by its running days; for
            // example, 1.5 days remaining in a 3-day event gives a start 1.5 days ago. An inactive
            // event uses its next start timestamp.
            DateTime startTime = m_currentEventDataWithStatus.Key.IsActive? endTime.Subtract(new TimeSpan(m_currentEventDataWithStatus.Key.RunningTimeInDays, 0, 0, 0)) : DIContainer.TimingHelper.TimeStampToDateTime(m_currentEventDataWithStatus.Key.NextStartTimestamp);

            m_eventTimeSpan.text = string.Format(timeSpanFormat, startTime, endTime);
        }

        // Highlights the matching list element, if one exists at that index.
        if (m_listElements.Count > eventNumber)
        {
            m_listElements[eventNumber].SetActive();
        }

        if (m_currentEventDataWithStatus.Key.EventBalancingData.CurrencyRewards != null && m_currentEventDataWithStatus.Key.EventBalancingData.CurrencyRewards.Count > 0)
        {
            // Slots beyond the number of rewards only get empty text, their roots stay as they
            // were; with no rewards the loop is skipped and the whole reward root is hidden below.
            for (int i = 0; i < m_eventRewardList.Count; i++)
            {
                if (i >= m_currentEventDataWithStatus.Key.EventBalancingData.CurrencyRewards.Count)
                {
                    m_eventRewardList[i].m_RewardText.text = string.Empty;
                    continue;
                }
                InitializeCurrencyRewardDisplay(m_eventRewardList[i], m_currentEventDataWithStatus.Key.EventBalancingData.CurrencyRewards[i]);
            }
        }
        if (m_currencyRewardRoot != null)
            m_currencyRewardRoot.SetActive(m_currentEventDataWithStatus.Key.EventBalancingData.CurrencyRewards != null && m_currentEventDataWithStatus.Key.EventBalancingData.CurrencyRewards.Count > 0);
        // Claim shows only for a fulfilled event, and go-to for an active or inactive one, where
        // it cannot be pressed while the event is inactive.
        m_claimButton.gameObject.SetActive(m_currentEventDataWithStatus.Value == EventController.EventStatusType.Fulfilled);
        m_goToButton.gameObject.SetActive(m_currentEventDataWithStatus.Value == EventController.EventStatusType.Active || m_currentEventDataWithStatus.Value == EventController.EventStatusType.Inactive);
        m_goToButton.interactable = !(m_currentEventDataWithStatus.Value == EventController.EventStatusType.Inactive);
        // The animator's "Claimed" flag follows whether this event's reward has already been
        // claimed.
        m_claimAnimator.SetBool("Claimed", m_currentEventDataWithStatus.Value == EventController.EventStatusType.Claimed);
        m_eventHeadline.text = DIContainer.LocaService.Tr(m_currentEventDataWithStatus.Key.EventBalancingData.Headline);
        // With loot modifiers, the description is a format string filled with each modifier as a
        // percentage increase.
        if (m_currentEventDataWithStatus.Key.EventBalancingData.LootModifier != null)
        {
            //calculate percentage increase
            var count = m_currentEventDataWithStatus.Key.EventBalancingData.LootModifier.Count;
            var percentIncreases = new object[count];
            var index = 0;
            foreach (var lootModifierValue in m_currentEventDataWithStatus.Key.EventBalancingData.LootModifier.Values)
            {
                // For example, a modifier of 1.5 becomes 50 and 1.25 becomes 25.
                percentIncreases[index] = (lootModifierValue - 1) * 100;
                index++;
            }

            //check count of additions in loca
            var incrementFormatString = DIContainer.LocaService.Tr(m_currentEventDataWithStatus.Key.EventBalancingData.Description);
            // When the format string uses an index the array cannot fill, an error is logged and
            // the description keeps its previous text.
            if (IsFormatStringInRange(incrementFormatString, count))
            {
                m_eventDescription.text = string.Format(incrementFormatString, percentIncreases);
            }
            else
            {
                DebugLog.Error(GetType(), "Index of LootModifier value in loca string out of range");
            }
        }
        else
        {
            m_eventDescription.text = DIContainer.LocaService.Tr(m_currentEventDataWithStatus.Key.EventBalancingData.Description);
        }
    }

    /// <summary>
    /// Returns false if any numbered placeholder in formatString has an index of range or higher,
    /// and true otherwise. For example, "{0} and {1:N0}" gives true for a range of 2 and false for
    /// a range of 1.
    /// </summary>
    private bool IsFormatStringInRange(string formatString, int range)
    {
        var startIndex = 0;
        do
        {
            // IndexOf returns -1 when no more "{" is found, so startIndex becomes 0 and the check
            // passes.
            startIndex = formatString.IndexOf("{", startIndex)+1;
            if (startIndex == 0)
            {
                return true;
            }
            var numberLength = formatString.IndexOf("}", startIndex) - startIndex;
            var actualNumber = formatString.Substring(startIndex, numberLength);
            // An alignment or format part after "," or ":" is removed, leaving only the index.
            var separatorIndex = actualNumber.IndexOfAny(new[] { ',', ':' });
            if (separatorIndex >= 0)
            {
                actualNumber = actualNumber.Substring(0, separatorIndex);
            }
            int intFromString;
            // Text that is not a number is skipped and the search goes on from after that "{".
            if (!int.TryParse(actualNumber.Trim(), out intFromString))
            {
                continue;
            }
            if (intFromString >= range)
            {
                return false;
            }
        } while (startIndex != 0);
        return true;
    }

    public void OnGoToButtonPressed()
    {
        // Combat events lead to the world map and shop events to their shop category; other event
        // types do nothing.
        switch (m_currentEventDataWithStatus.Key.EventBalancingData.EventType)
        {
            case SAC.Shared.Enums.EventType.Combat:
                {
                    StartCoroutine(ShowWorldMap());

                    break;
                }
            case SAC.Shared.Enums.EventType.Shop:
                {
                    GoToShopCategory(m_currentEventDataWithStatus.Key.EventBalancingData);
                    
                    break;
                }
        }
    }

    public void OnClaimButtonPressed()
    {
        // The spinner is hidden in the server callback.
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        DIContainer.SACWebClient.ClaimPurchaseEvent(
			response => {
				m_root.HideLoadingSpinner();
				// A null response only hides the spinner; the popup keeps its unclaimed state.
				if( response != null )
				{
                    // A non-empty inventory blob replaces the local inventory with the server's
                    // version.
                    if (response.InventoryBlob != null && response.InventoryBlob.Length > 0)
                    {
                        m_root.Inventory.ReceiveInitialUpdate(DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob));
                    }

                    if (response.PurchaseEvents != null && response.PurchaseEvents.Count > 0)
                    {
                        ControllerContainer.Account.m_PurchaseEventData = response.PurchaseEvents;
                    }

                    // The claim animation is triggered now, "Claimed" is set one frame later, and
                    // the claim button hides after 0.1 seconds.
                    m_claimAnimator.SetTrigger("Claim");

					StartCoroutine(SetPopupClaimedDelayed());
					StartCoroutine(DisableClaimButtonAfter(0.1f));
                    UpdateListElements();

				}
			},
			m_root.Character.GetCharacterName(),
                m_currentEventDataWithStatus.Key.EventBalancingData.NameId
            );
    }

    /// <summary>
    /// Rebuilds the event list from the controller's purchase event data and forecast, then
    /// re-initializes the existing elements by index.
    /// </summary>
    private void UpdateListElements()
    {
        m_sceneParameters.Events = ControllerContainer.Event.GetEventDataToDisplay(ControllerContainer.Event.GetEventBalancingDataToDisplay(ControllerContainer.Account.m_PurchaseEventData, ControllerContainer.Event.GetEventForecastDays()));

        for (int i = 0; i < m_listElements.Count; i++)
        {
            if (m_events.Count > i)
            {
                m_listElements[i].Initialize(m_events[i].Key, m_events[i].Value, this, i, m_eventListElementToggleGroup);
            }
            else
            {
                // Elements beyond the new list length are hidden; no new elements are created if
                // the list grew.
                m_listElements[i].gameObject.SetActive(false);
            }
        }
    }

    IEnumerator DisableClaimButtonAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        m_claimButton.gameObject.SetActive(false);
    }

    IEnumerator SetPopupClaimedDelayed()
    {
        yield return null;   // Wait one frame
        m_claimAnimator.SetBool("Claimed", true);
    }

    /// <summary>
    /// Opens the shop at the event's category, or at the category of its first listed shop offer;
    /// with neither, nothing happens.
    /// </summary>
    private void GoToShopCategory(EventBalancingData eventBalancingData)
    {
        string name = string.Empty;
        if (!string.IsNullOrEmpty(eventBalancingData.ActiveInShopCategory))
        {
            name = eventBalancingData.ActiveInShopCategory;
        }
        else if (eventBalancingData.ActiveInShopOffers != null && eventBalancingData.ActiveInShopOffers.Count > 0)
        {
            var shopOffer = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>(eventBalancingData.ActiveInShopOffers[0]);
            if (shopOffer != null)
                name = shopOffer.CategoryId;
        }

        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        // The popup leaves the stack first, and is shown again when the camp menu is next added.
        ControllerContainer.UiStack.Back();
        var campUiChild = m_uiRoot.GetUiChildForState("Menu_Camp");
        if (campUiChild != null)
        {
            campUiChild.AddStarted.AddListener(() =>
            {
                // The listener removes all AddStarted listeners on the camp child, including any
                // others, so it runs only once.
                campUiChild.AddStarted.RemoveAllListeners();
                // Event UI has to be activated after the camp, because it is part of the camp ui 
                ControllerContainer.Event.ShowEventUI();
                // Adding EventUi temp to stack again, because ShowEventUi removes it before shop is opened
                ControllerContainer.UiStack.AddUiStateToStack("Popup_Event", delegate
                {
                    m_uiRoot.RemoveUiState();
                });
            });
        }
        // The shop is opened with this popup's name and the camp menu state as arguments.
        ControllerContainer.ShopData.GoToShopCategory(name, "EventPopupUIScene", "Menu_Camp");
    }


    /// <summary>
    /// Leaves the popup and shows the world map loading screen; the switch to the world map runs
    /// from the loading screen's delegate, and InitializeWorldMap finishes it.
    /// </summary>
    private IEnumerator ShowWorldMap()
    {
        if (m_root == null)
        {
            yield break;
        }

        ControllerContainer.UiStack.Back();
        
        m_loadingScreen.SetLoadingActions(null, delegate
        {
            m_root.SACUiLoader.SwitchUiMainState(UIMainState.WorldMap, InitializeWorldMap);
        }, null, null, true, LoadingScreenType.Worldmap);
    }

    /// <summary>
    /// Once the world map scene is loaded, initializes it, refreshes its difficulty toggles and
    /// pushes it onto the UI stack with its GoBack handler; the loading screen is hidden when the
    /// state switch completes.
    /// </summary>
    private void InitializeWorldMap()
    {
        var uiWorldMap = m_root.Registry.GetMonoBehaviour<WorldMapUIScene>();
        if (uiWorldMap == null || m_uiRoot == null)
        {
            return;
        }

        uiWorldMap.Initialize();
        uiWorldMap.DifficultyToggles.RefreshToggles();
        ControllerContainer.UiStack.AddUiStateToStack("Menu_WorldMap", uiWorldMap.GoBack);
        m_uiRoot.SwitchUiState("Menu_WorldMap", m_loadingScreen.HideLoadingScreen);
    }
}
