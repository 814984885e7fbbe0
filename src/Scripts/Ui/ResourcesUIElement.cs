/*
 * Drives the top resource bar: it shows stamina, skill points, gold, diamonds, gacha keys, honor
 * and adventure tokens, the player level, the VIP level and the camp shortcuts. Start registers
 * the element and listens for UI state changes. The first state change that finds character,
 * account and inventory data runs Initialize, which hooks the stamina and skill point change
 * callbacks and fills every text. After that, each new state name is looked up in
 * m_resourceUiStates, and the result decides whether the whole bar is shown and which sub-elements
 * are animated in or out. The buttons at the end open shops, popups and other scenes, and several
 * of them act as toggles while the refresh popup is open.
 */
using System;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourcesUIElement : BaseUIElement
{
    /// <summary>
    /// Each value is used as an index into m_resourceDisplayAnimator: Stamina is 0, SkillPoints 1,
    /// GachaKeys 2, HonorToken 3 and AdventureToken 4. None (5) is guarded and never used as an
    /// index.
    /// </summary>
    public enum ResourceState
    {
        Stamina = 0,
        SkillPoints,
        GachaKeys,
        HonorToken,
        AdventureToken,
        None
    };

    /// <summary>
    /// Pairs an inventory subtype with the RectTransform that OpenCurrencyPreview passes to the
    /// preview element as its anchor. The first entry with a matching subtype wins.
    /// </summary>
    [Serializable]
    class SubTypeRectTransform
    {
        public InventorySubType m_InventorySubType;
        public RectTransform m_RectTransform;
    }

    [SerializeField]
    Animator m_contentAnimator;

    [SerializeField]
    TextMeshProUGUI m_staminaText;
    [SerializeField]
    TextMeshProUGUI m_goldText;
    [SerializeField]
    TextMeshProUGUI m_diamondText;
    [SerializeField]
    TextMeshProUGUI m_skillPointsText;
    [SerializeField]
    TextMeshProUGUI m_honorTokenText;
    [SerializeField]
    TextMeshProUGUI m_adventureTokenText;

    /// <summary>
    /// The entry order is fixed by RefreshResourceBarByType: index 0 is KeyGem, 1 is KeyKrystal and
    /// 2 is KeyHeart.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI[] m_gachaKeyTexts;

    [SerializeField]
    TextMeshProUGUI m_playerLevelText;
    [SerializeField]
    TextMeshProUGUI m_vipLevelText;

    [SerializeField]
    Animator m_playerIconAnimator;

    [SerializeField]
    Animator m_bottomShortcutsAnimator;

    [SerializeField]
    TextMeshProUGUI m_staminaTimerText;
    [SerializeField]
    Image m_staminaIcon;
    /// <summary>
    /// Sprite 0 is shown while stamina is at its cap, and sprite 1 while it is below the cap and
    /// the timer is visible.
    /// </summary>
    [SerializeField]
    Sprite[] m_staminaIconSprites;

    [SerializeField]
    TextMeshProUGUI m_skillPointsTimerText;

    [SerializeField]
    Image m_playerIcon;

    /// <summary>
    /// Indexed by ResourceState, so the inspector order must match the enum. The array needs at
    /// least five entries, one per non-None value, or the lookups in DisplayResourceChildElement
    /// throw.
    /// </summary>
    [SerializeField]
    Animator[] m_resourceDisplayAnimator;

    [SerializeField]
    Animator m_goldDisplayAnimator;

    [SerializeField]
    GameObject m_championLevelTag;

    [SerializeField]
    GameObject m_dailyLoginAttentionMarker;

    [SerializeField]
    GameObject m_eventAttentionMarker;

    [SerializeField]
    private List<SubTypeRectTransform> m_subTypeRectTransformList;

    private GlobalBalancingData m_staminaCapBalancingData;

    /// <summary>
    /// When false, UpdateElementDisplay ignores UI state changes, and the layout changes only
    /// through direct calls to UpdateResourceBarDisplay.
    /// </summary>
    private bool m_useAutoUpdate = true;
    /// <summary>
    /// The first UpdateResourceBarDisplay call only fires the "SetActive" triggers and records the
    /// state. Show and Hide transitions start on later calls.
    /// </summary>
    private bool m_firstStartFinished = false;

    /// <summary>
    /// These defaults appear in the "x / max" texts only until Initialize replaces them with the
    /// ValueMaxCap of each currency.
    /// </summary>
    private int m_maxStamina = 55;
    private int m_maxSkillPoints = 7;

    /// <summary>
    /// A default instance, as returned by GetResourceUiState for an unknown name, has
    /// displayResourceUI false, resourceState Stamina (enum value 0, not None) and every other flag
    /// false.
    /// </summary>
    public struct ResourceUIState
    {
        public bool displayResourceUI;
        public bool displayPlayerIcon;
        public bool displayBottomShortcuts;
        public ResourceState resourceState;
        public bool hideGoldElement;

        /// <summary>
        /// Used for states where the bar is hidden, or shown without a highlighted resource.
        /// resourceState is None, so DisplayResourceChildElement hides the old resource display and
        /// shows nothing in its place.
        /// </summary>
        public ResourceUIState(bool displayResourceUi, bool hideGoldElement = false)
        {
            displayResourceUI = displayResourceUi;
            displayPlayerIcon = false;
            displayBottomShortcuts = false;
            resourceState = ResourceState.None;
            this.hideGoldElement = hideGoldElement;
        }

        /// <summary>
        /// This constructor always shows the bar, and never hides gold through the flag.
        /// </summary>
        public ResourceUIState(ResourceState resourceState, bool displayPlayerIcon = false, bool displayBottomShortcuts = false)
        {
            displayResourceUI = true;
            this.displayPlayerIcon = displayPlayerIcon;
            this.displayBottomShortcuts = displayBottomShortcuts;
            this.resourceState = resourceState;
            hideGoldElement = false;
        }
    }

    /// <summary>
    /// Starts as the default struct, so its resourceState is Stamina until UpdateResourceBarDisplay
    /// first stores a state.
    /// </summary>
    private ResourceUIState m_currentResourceUIState;
    private InventorySubType m_inventorySubType;
    private bool m_popupOpened;
    private bool m_initialized;
    [SerializeField]
    private SpecialOfferShortcuts m_specialOfferShortcuts;

    public SpecialOfferShortcuts SpecialOfferShortcuts
    {
        get { return m_specialOfferShortcuts; }
    }

    /// <summary>
    /// Keyed by UI state name. Menu_Camp is the only entry that shows the player icon and the
    /// bottom shortcuts. UpdateElementDisplay drops names that start with "Popup" or "Element"
    /// before the lookup, so the Element_Loading and Popup_LevelUp entries are reached only through
    /// direct GetResourceUiState calls.
    /// </summary>
    private readonly Dictionary<string, ResourceUIState> m_resourceUiStates = new Dictionary<string, ResourceUIState>
    {
        {"Menu_Camp", new ResourceUIState(ResourceState.Stamina, true, true)},
        {"Menu_Skills", new ResourceUIState(ResourceState.SkillPoints)},
        {"Menu_Missions", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_BattlePreparation", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Inventory", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Gacha", new ResourceUIState(ResourceState.GachaKeys)},
        {"Menu_Shop", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Upgrade", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Expedition", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Messages", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Friends", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Vip", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Account", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_LanguageSelection", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_About", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Settings", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Credits", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_Dungeon", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_DifficultySelection", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_PvP", new ResourceUIState(ResourceState.HonorToken)},
        {"Menu_Leaderboards", new ResourceUIState(ResourceState.Stamina)},
        {"Menu_WorldMap", new ResourceUIState(false)},
        {"Menu_Combat", new ResourceUIState(false)},
        {"Menu_BattleResult", new ResourceUIState(false)},
        {"Element_Loading", new ResourceUIState(false)},
        {"Menu_Pause", new ResourceUIState(false)},
        {"Menu_Defeat", new ResourceUIState(false)},
        {"Popup_LevelUp", new ResourceUIState(false)}
    };

    /// <summary>
    /// This property and the three below resolve their target through m_root on every access, so
    /// registry lookups run each time they are read.
    /// </summary>
    private SpriteAssignment m_avatarSprites
    {
        get { return m_root.SpriteAssignment; }
    }

    private AccountUIScene m_accountUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<AccountUIScene>(); }
    }

    private InventoryController m_inventoryController
    {
        get { return m_root.Inventory; }
    }

    private CurrencyPreviewUIElement m_currencyPreviewUiElement
    {
        get { return m_root.Registry.GetMonoBehaviour<CurrencyPreviewUIElement>(); }
    }

    [SerializeField]
    private Image m_achievementServiceIcon;

    /// <summary>
    /// Initialize is not called here. It runs lazily from UpdateElementDisplay once the required
    /// data exists.
    /// </summary>
    void Start()
    {
        m_root.Registry.AddMonoBehaviour(this);
        m_uiRoot.StateChangeStarted.AddListener(UpdateElementDisplay);
        DIContainer.LocaService.LocaChangeFinished += RefreshResourceBar;
    }

    /// <summary>
    /// Refreshes the level each time the object becomes active, because level changes made while it
    /// was inactive are not pushed to it.
    /// </summary>
    void OnEnable()
    {
        UpdatePlayerLevelText();
    }

    /// <summary>
    /// The four change callbacks are removed even if Initialize never added them.
    /// </summary>
    void OnDestroy()
    {
        m_root.Stamina.RemoveCurrencyChangeAction(UpdateStamina);
        m_root.Stamina.RemoveTimerChangeAction(UpdateStaminaTimer);
        m_root.SkillPoints.RemoveCurrencyChangeAction(UpdateSkillPoints);
        m_root.SkillPoints.RemoveTimerChangeAction(UpdateSkillPointsTimer);

        if (m_uiRoot != null)
        {
            m_uiRoot.StateChangeStarted.RemoveListener(UpdateElementDisplay);
        }

        DIContainer.LocaService.LocaChangeFinished -= RefreshResourceBar;
    }

    /// <summary>
    /// Each early return leaves m_initialized false, so UpdateElementDisplay tries again on the
    /// next state change. Calls made once initialization has succeeded return at once.
    /// </summary>
    public void Initialize()
    {
        if (m_initialized || m_root.Character.GetFullCharacterData() == null || !ControllerContainer.Account.IsAccountDataAvailable)
        {
            return;
        }

        Sprite sprite;
        // The icon name is "Icon" plus a suffix derived from the achievement service's social
        // type. If no sprite matches, the image keeps its current sprite.
        if(m_root.SpriteAssignment.TryGetSprite("Icon" + ControllerContainer.SocialData.GetAchievementServiceIconSuffix(DIContainer.AchievementService.GetSocialType()),  out sprite))
        {
            m_achievementServiceIcon.sprite = sprite;
            m_achievementServiceIcon.SetNativeSize();
        }

        m_root.Stamina.AddCurrencyValueChangeAction(UpdateStamina);
        m_root.Stamina.AddTimerChangeAction(UpdateStaminaTimer);
        m_root.SkillPoints.AddCurrencyValueChangeAction(UpdateSkillPoints);
        m_root.SkillPoints.AddTimerChangeAction(UpdateSkillPointsTimer);

        // The caps are read before the first UpdateStamina and UpdateSkillPoints calls so that the
        // initial texts already show the real maxima.
        m_maxStamina = m_root.Stamina.ValueMaxCap;

        m_maxSkillPoints = m_root.SkillPoints.ValueMaxCap;

        UpdateStamina(m_root.Stamina.GetCurrentCurrencyValue());
        UpdateSkillPoints(m_root.SkillPoints.GetCurrentCurrencyValue());

        if (m_inventoryController == null) {
            return;
        }

        UpdatePlayerIcon();
        RefreshResourceBar();
        UpdateEventAttentionMarker();
        UpdateDailyRewardAttentionMarker();
        m_initialized = true;
    }

    /// <summary>
    /// Updates the level and VIP texts, then rebuilds every inventory-backed text from the resource
    /// list.
    /// </summary>
    public void RefreshResourceBar()
    {
        UpdatePlayerLevelText();
        m_vipLevelText.text = string.Format(DIContainer.LocaService.Tr("txt_resource_vip_level"), ControllerContainer.Account.CurrentVipLevel);

        List<InventoryData> resourceProvider = m_root.Inventory.GetInventoryByType(InventoryType.Resource);

        // With no list, the level and VIP texts are updated but the resource texts keep their old
        // values.
        if (resourceProvider == null) { return; }

        // Resetting to "0" first makes a resource missing from the inventory show 0 instead of a
        // stale value. The stamina and skill point texts are not reset; they change only if those
        // subtypes appear in the list.
        for (int i = 0; i < m_gachaKeyTexts.Length; i++)
        {
            m_gachaKeyTexts[i].text = "0";
        }

        m_diamondText.text = "0";
        m_goldText.text = "0";
        m_honorTokenText.text = "0";
        m_adventureTokenText.text = "0";

        foreach (var item in resourceProvider)
        {
            // Passing the item avoids a second search of the inventory inside
            // RefreshResourceBarByType.
            RefreshResourceBarByType((InventorySubType)item.Subtype, item);
        }
    }

    public void RefreshResourceBarByType(InventorySubType inventorySubType, InventoryData cachedInventoryData = null)
    {
        // Without cached data, the first resource entry with a matching subtype is used.
        if (cachedInventoryData == null)
        {
            List<InventoryData> resourceProvider = m_root.Inventory.GetInventoryByType(InventoryType.Resource);

            if (resourceProvider != null && resourceProvider.Count > 0)
            {
                cachedInventoryData = resourceProvider.Find(inventoryData => inventoryData.Subtype == (int)inventorySubType);
            }
        }

        if (cachedInventoryData == null)
        {
            // A subtype with no inventory entry only logs an error and leaves its text unchanged.
            DebugLog.Error(GetType(), string.Format("Couldn't update resource bar text, because no InventoryData of InventorySubType: '{0}' could be found in the Inventory", inventorySubType.ToString()));
            return;
        }

        switch (inventorySubType)
        {
            case InventorySubType.Gold:
                // Gold, diamonds and tokens go through FormatNumberToDK, while the gacha key
                // counts further down are written as plain integers.
                m_goldText.text = DIContainer.FormattingHelper.FormatNumberToDK(cachedInventoryData.Value);
                break;
            case InventorySubType.Diamond:
                m_diamondText.text = DIContainer.FormattingHelper.FormatNumberToDK(cachedInventoryData.Value);
                break;
            case InventorySubType.KeyGem:
                // The bool cast uses Unity's object check, so a missing or destroyed text
                // component is skipped rather than written to.
                if (m_gachaKeyTexts.Length > 0 && (bool)m_gachaKeyTexts[0])
                {
                    m_gachaKeyTexts[0].text = cachedInventoryData.Value.ToString();
                }
                break;
            case InventorySubType.KeyKrystal:
                if (m_gachaKeyTexts.Length > 1 && (bool)m_gachaKeyTexts[1])
                {
                    m_gachaKeyTexts[1].text = cachedInventoryData.Value.ToString();
                }
                break;
            case InventorySubType.KeyHeart:
                if (m_gachaKeyTexts.Length > 2 && (bool)m_gachaKeyTexts[2])
                {
                    m_gachaKeyTexts[2].text = cachedInventoryData.Value.ToString();
                }
                break;
            // Skill points and stamina go through the same methods as the change callbacks, so
            // they get the " / max" suffix.
            case InventorySubType.SkillPoints:
                UpdateSkillPoints(cachedInventoryData.Value);
                break;
            case InventorySubType.HonorPoints:
                m_honorTokenText.text = DIContainer.FormattingHelper.FormatNumberToDK(cachedInventoryData.Value);
                break;
            case InventorySubType.AdventureTokens:
                m_adventureTokenText.text = DIContainer.FormattingHelper.FormatNumberToDK(cachedInventoryData.Value);
                break;
            case InventorySubType.Stamina:
                UpdateStamina(cachedInventoryData.Value);
                break;
            // Resource subtypes not listed here are ignored without a log.
            default:
                break;
        }

        return;
    }

    private void UpdatePlayerIcon()
    {
        Sprite sprite;
        // Looks for the sprite "Avatar_" plus the character name. If none is found, the current
        // icon stays.
        if(m_avatarSprites.TryGetSprite("Avatar_" + m_root.Character.GetCharacterName(), out sprite))
        {
            m_playerIcon.sprite = sprite;
        }
    }

    private void UpdatePlayerLevelText()
    {
        if (m_root.Character == null) return;


        // Champion level replaces the normal level only at max level with a non-zero champion
        // level. Below max level, the normal level shows. At max level with champion level 0, the
        // normal level also shows. At max level with champion level 3, "3" shows together with the
        // champion tag.
        if (!m_root.Character.IsMaxLevel()
            || m_root.Character.GetCurrentChampionLevel() == 0)
        {
            m_championLevelTag.SetActive(false);
            m_playerLevelText.text = m_root.Character.GetCurrentLevel().ToString();
        }
        else
        {
            m_championLevelTag.SetActive(true);
            m_playerLevelText.text = m_root.Character.GetCurrentChampionLevel().ToString();

        }
    }

    private void UpdateStamina(int staminaAmount)
    {
        // For example, 30 stamina with a cap of 55 shows the formatted 30 followed by " / 55".
        m_staminaText.text = DIContainer.FormattingHelper.FormatNumberToDK(staminaAmount) + " / " +
                             m_maxStamina;
    }

    /// <summary>
    /// Whether the timer shows depends on the current stamina value, not on the timer argument. The
    /// IsActive checks make the text toggle and the icon swap happen only on the transition between
    /// full and not full.
    /// </summary>
    private void UpdateStaminaTimer(int currentTimerInSeconds)
    {
        if (m_root.Stamina.GetCurrentCurrencyValue() >= m_maxStamina)
        {
            if (m_staminaTimerText.IsActive())
            {
                m_staminaTimerText.gameObject.SetActive(false);

                if (m_staminaIconSprites.Length > 0)
                {
                    m_staminaIcon.sprite = m_staminaIconSprites[0];
                }
            }
        }
        else
        {
            if (!m_staminaTimerText.IsActive())
            {
                m_staminaTimerText.gameObject.SetActive(true);

                if (m_staminaIconSprites.Length > 1)
                {
                    m_staminaIcon.sprite = m_staminaIconSprites[1];
                }
            }

            // Only minutes and seconds are formatted, so 125 seconds shows "2:05". Hours are not
            // part of the text: 3725 seconds is 1 h 2 min 5 s and also shows "2:05".
            TimeSpan calc = TimeSpan.FromSeconds(currentTimerInSeconds);

            if (m_staminaTimerText != null)
            {
                m_staminaTimerText.text = string.Format("{0:D1}:{1:D2}", calc.Minutes, calc.Seconds);
            }
        }
    }

    private void UpdateSkillPoints(int skillPointAmount)
    {
        m_skillPointsText.text = DIContainer.FormattingHelper.FormatNumberToDK(skillPointAmount) + " / " +
                                 m_maxSkillPoints;
    }

    /// <summary>
    /// Works like UpdateStaminaTimer, except that no icon sprite is swapped.
    /// </summary>
    private void UpdateSkillPointsTimer(int currentTimerInSeconds)
    {
        if (m_root.SkillPoints.GetCurrentCurrencyValue() >= m_maxSkillPoints)
        {
            if (m_skillPointsTimerText.IsActive())
            {
                m_skillPointsTimerText.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!m_skillPointsTimerText.IsActive())
            {
                m_skillPointsTimerText.gameObject.SetActive(true);
            }

            TimeSpan calc = TimeSpan.FromSeconds(currentTimerInSeconds);

            if (m_skillPointsTimerText != null)
            {
                m_skillPointsTimerText.text = string.Format("{0:D1}:{1:D2}", calc.Minutes, calc.Seconds);
            }
        }
    }

    /// <summary>
    /// The marker is driven by whether a daily reward can be claimed. It is refreshed from
    /// Initialize and whenever a state with the player icon is displayed.
    /// </summary>
    public void UpdateDailyRewardAttentionMarker()
    {
        m_dailyLoginAttentionMarker.SetActive(ControllerContainer.DailyReward.IsDailyRewardClaimAvailable());
    }

    /// <summary>
    /// Shows the marker when the event controller reports a new event.
    /// </summary>
    public void UpdateEventAttentionMarker()
    {
        m_eventAttentionMarker.SetActive(ControllerContainer.Event.IsNewEventAvailable());
    }

    /// <summary>
    /// Used when a resource was picked up in a battle.
    /// Because changed resources are not automatically loaded. 
    /// Only after the character options were displayed.
    /// </summary>
    /// <param name="inventorySubType">InventorySubType of resource display data to update.</param>
    /// <param name="valueToAdd">The volume by which the currently displayed resource data shall be updated.</param>
    public void DisplayLocalInventoryChange(InventorySubType inventorySubType, int valueToAdd)
    {
        // The container is found through the inventory type derived from the subtype, so the
        // temporary updates land in the same container that holds this resource.
        InventoryData inventoryData = m_root.Inventory.GetStackableInventoryDataBySubType(inventorySubType);
        InventoryContainer inventoryContainer = m_root.Inventory.GetInventoryContainerByType(DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType));

        // With no existing entry, a placeholder with id "tempId" and value 0 is added first, so
        // the following Change update has an entry to apply to.
        if (inventoryData == null)
        {
            inventoryData = new InventoryData
            {
                Id = "tempId"
                ,
                Name = DIContainer.BalancingProvider.NameIdToDatabaseId(inventorySubType.ToString())
                ,
                Type = (int)DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType)
                ,
                Subtype = (int)inventorySubType
                ,
                Value = 0
            };

            if (inventoryContainer != null)
            {
                inventoryContainer.ApplyTempUpdate(ContentUpdateType.Add, inventoryData.Id, inventoryData);
            }
        }

        // For example, a stored value of 100 with valueToAdd 25 becomes 125.
        inventoryData.Value += valueToAdd;

        if (inventoryContainer != null)
        {
            inventoryContainer.ApplyTempUpdate(ContentUpdateType.Change, inventoryData.Id, inventoryData);
        }

        // Rereads the whole resource list instead of updating one text, so every resource display
        // is rebuilt after the change.
        RefreshResourceBar();
    }

    /// <summary>
    /// Unknown names are only logged, and the default struct is returned. The caller then hides the
    /// bar and treats Stamina as the selected resource.
    /// </summary>
    public ResourceUIState GetResourceUiState(string uiStateName)
    {
        ResourceUIState resourceUiState = new ResourceUIState();

        if (!m_resourceUiStates.TryGetValue(uiStateName, out resourceUiState))
        {
            DebugLog.Log(GetType(), "Resource UI-state for UI-state: " + uiStateName + " hasn't been found.");
        }

        return resourceUiState;
    }

    /// <summary>
    /// A request is ignored while the matching "Show" or "Hide" parameter is already set. It is
    /// also ignored while the animator is already in the "Visible" state (for show) or the "Hide"
    /// state (for hide), which prevents retriggering the same transition.
    /// </summary>
    public void ForceToggleResourceBarDisplay(bool display)
    {
        if (m_contentAnimator != null)
        {
            if (!m_contentAnimator.GetBool(display ? "Show" : "Hide"))
            {
                AnimatorStateInfo state = m_contentAnimator.GetCurrentAnimatorStateInfo(0);

                if (!state.IsName(display ? "Visible" : "Hide"))
                {
                    m_contentAnimator.SetTrigger(display ? "Show" : "Hide");
                }
            }
        }
    }

    public void SetAutoUpdate(bool value)
    {
        m_useAutoUpdate = value;
    }

    /// <summary>
    /// Listener for StateChangeStarted, so the layout changes as a transition begins.
    /// </summary>
    private void UpdateElementDisplay(string nextState)
    {
        if(m_initialized == false)
        {
            Initialize();
        }

        // States that start with "Popup" or "Element" are skipped, so a popup such as
        // Popup_LevelUp leaves the bar in the layout of the menu beneath it.
        if(m_initialized == false || string.IsNullOrEmpty(nextState) || nextState.StartsWith("Popup") || nextState.StartsWith("Element") || m_useAutoUpdate == false)
        {
            return;
        }

        ResourceUIState resourceUiState = GetResourceUiState(nextState);
        UpdateResourceBarDisplay(resourceUiState);
    }

    public void UpdateResourceBarDisplay(ResourceUIState resourceUiState)
    {

        // The whole bar is shown or hidden only when its visibility differs from the requested
        // one, so repeated states do not replay the UI root's show or hide.
        var element = m_uiRoot.GetUIElementForState("Element_Resources");
        if(element != null)
        {
            if(resourceUiState.displayResourceUI == false && element.IsShown)
            {
                m_uiRoot.HideUIElement("Element_Resources");
            }
            else if(resourceUiState.displayResourceUI == true && element.IsShown == false)
            {
                m_uiRoot.ShowUIElement("Element_Resources");
            }
        }

        if (m_firstStartFinished == false)
        {
            // Only the stamina display (index 0) and gold are activated on first start, whatever
            // resourceState was requested.
            if (m_resourceDisplayAnimator.Length > 0)
            {
                m_resourceDisplayAnimator[0].SetTrigger("SetActive");
            }
            m_goldDisplayAnimator.SetTrigger("SetActive");

            if (resourceUiState.displayPlayerIcon)
            {
                m_playerIconAnimator.SetTrigger("SetActive");
            }

            if (resourceUiState.displayBottomShortcuts)
            {
                m_bottomShortcutsAnimator.SetTrigger("SetActive");
            }

            m_firstStartFinished = true;
            // Storing the state here means the next call compares its resource against this one.
            // On first start the bar was activated with stamina regardless of the requested
            // resource.
            m_currentResourceUIState = resourceUiState;
            return;
        }

        // Resource and gold displays are updated first, then the player icon and shortcuts. The
        // attention markers are refreshed only when the icon is shown.
        DisplayResourceChildElement(resourceUiState.resourceState, resourceUiState.hideGoldElement);

        ChangeVisibiltyOfSubElement(m_playerIconAnimator, resourceUiState.displayPlayerIcon);
        ChangeVisibiltyOfSubElement(m_bottomShortcutsAnimator, resourceUiState.displayBottomShortcuts);

        if (resourceUiState.displayPlayerIcon)
        {
            UpdateEventAttentionMarker();
            UpdateDailyRewardAttentionMarker();
        }

        m_currentResourceUIState = resourceUiState;
    }

    private void DisplayResourceChildElement(ResourceState nextResourceState, bool hideGoldElement)
    {
        // When the resource is unchanged, the gold toggle is skipped too, so hideGoldElement takes
        // effect only when the resource state changes.
        if (m_currentResourceUIState.resourceState == nextResourceState)
        {
            return;
        }

        // Hides the old display, shows the new one, then adjusts gold. Going from Menu_Camp
        // (Stamina) to Menu_Gacha (GachaKeys) hides animator 0, shows animator 2 and hides gold.
        HideResourceChildElement(m_currentResourceUIState.resourceState);

        if (nextResourceState != ResourceState.None && m_resourceDisplayAnimator[(int)nextResourceState] != null)
        {
            // Show is not retriggered if the animator already reports the "Visible" state.
            if (!m_resourceDisplayAnimator[(int)nextResourceState].GetCurrentAnimatorStateInfo(0).IsName("Visible"))
            {
                m_resourceDisplayAnimator[(int)nextResourceState].SetTrigger("Show");
            }
        }

        ToggleGoldElement(nextResourceState, hideGoldElement);
    }

    private void HideResourceChildElement(ResourceState resourceStateToHide)
    {
        if (resourceStateToHide != ResourceState.None && m_resourceDisplayAnimator[(int)resourceStateToHide] != null)
        {
            // Hide is not retriggered if the animator already reports the "Hidden" state.
            if (!m_resourceDisplayAnimator[(int)resourceStateToHide].GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                m_resourceDisplayAnimator[(int)resourceStateToHide].SetTrigger("Hide");
            }
        }
    }

    /// <summary>
    /// Gold is visible unless the gacha keys are selected or forceHide is set. Triggers fire only
    /// from the settled "Hidden" or "Visible" states, so a gold animator still in transition is
    /// left alone.
    /// </summary>
    private void ToggleGoldElement(ResourceState nextResourceState, bool forceHide)
    {
        if (m_goldDisplayAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden")
            && nextResourceState != ResourceState.GachaKeys
            && !forceHide)
        {
            m_goldDisplayAnimator.SetTrigger("Show");
        }
        else if (m_goldDisplayAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            if (nextResourceState == ResourceState.GachaKeys
                || forceHide)
            {
                m_goldDisplayAnimator.SetTrigger("Hide");
            }
        }
    }

    /// <summary>
    /// Fires a trigger only when the animator rests in the opposite settled state. Mid-transition
    /// calls change nothing.
    /// </summary>
    private void ChangeVisibiltyOfSubElement(Animator animator, bool setVisible)
    {
        if (setVisible)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                animator.SetTrigger("Show");
            }
        }
        else if (!setVisible)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
            {
                animator.SetTrigger("Hide");
            }
        }
    }

    public void ShowStaminaPurchaseUi()
    {
        // While the refresh popup is open, the button closes it through the UI stack instead of
        // opening another. The same applies to the next three buttons.
        if (m_uiRoot.CurrentState == "Popup_Refresh")
        {
            ControllerContainer.UiStack.Back();
        }
        else
        {
            // The current state is passed along with the popup type.
            DIContainer.PopupService.DisplayRefreshPopup(RefreshPopupUIScene.RefreshPopupType.Stamina, m_uiRoot.CurrentState);
        }
    }

    public void ShowSkillPointPurchaseUi()
    {
        if (m_uiRoot.CurrentState == "Popup_Refresh")
        {
            ControllerContainer.UiStack.Back();
        }
        else
        {
            DIContainer.PopupService.DisplayRefreshPopup(RefreshPopupUIScene.RefreshPopupType.SkillPoints, m_uiRoot.CurrentState);
        }
    }

    public void GoToGoldShop()
    {
        if (m_uiRoot.CurrentState == "Popup_Refresh")
        {
            ControllerContainer.UiStack.Back();
        }
        else
        {
            // The source tag joins the class name with the current state, for example
            // "ResourcesUIElement_Menu_Camp".
            ControllerContainer.ShopData.GoToShopCategory("GoldCategory", "ResourcesUIElement_" + m_uiRoot.CurrentState);
        }
    }

    public void GoToDiamondShop()
    {
        if (m_uiRoot.CurrentState == "Popup_Refresh")
        {
            ControllerContainer.UiStack.Back();
        }
        else
        {
            ControllerContainer.ShopData.GoToShopCategory("DiamondCategory", "ResourcesUIElement_" + m_uiRoot.CurrentState);
        }
    }

    public void GoToAccountSettings()
    {
        m_uiRoot.SwitchUiState("Menu_Account");
        // "Menu_Camp" is passed regardless of the state the button was pressed from. The close
        // callback pushed onto the UI stack belongs to the account scene.
        m_accountUiScene.Initialize("Menu_Camp");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Account", m_accountUiScene.CloseAccountUiScene);
    }

    public void GoToVipUI()
    {
        // The current state is stored as PreviousScene next to the target "Menu_Vip".
        m_root.SACUiLoader.SwitchUiScene<VipUIScene>(new VipUIScene.VipUiSceneParameters
        {
            NextUiScene = "Menu_Vip",
            PreviousScene = m_uiRoot.CurrentState
        }, false);
    }

    public void ShowDailyRewardsUi()
    {
        ControllerContainer.DailyReward.ShowRewardUi(true);
    }

    public void ShowEventUi()
    {
        ControllerContainer.Event.ShowEventUI();
    }

    public void OpenCurrencyPreview(int inventorySubTypeAsInt)
    {
        // Integers not defined in InventorySubType are ignored, as are all calls while no
        // CurrencyPreviewUIElement is registered.
        if (m_currencyPreviewUiElement != null && Enum.IsDefined(typeof(InventorySubType), inventorySubTypeAsInt))
        {
            InventorySubType inventorySubType = (InventorySubType)inventorySubTypeAsInt;
            SubTypeRectTransform subTypeRectTrans = m_subTypeRectTransformList.Find(subTypeRectTrans2 => subTypeRectTrans2.m_InventorySubType == inventorySubType);
            // Stopping running coroutines and animations first lets a preview that is already open
            // restart cleanly for the new subtype. With no matching list entry, a null anchor is
            // passed.
            m_currencyPreviewUiElement.StopAllCoroutines();
            m_currencyPreviewUiElement.StopAllAnimations();
            m_currencyPreviewUiElement.InitializeCurrencyInfo(inventorySubType, subTypeRectTrans != null ? subTypeRectTrans.m_RectTransform : null);
            m_uiRoot.ShowUIElement("Element_CurrencyPreview");
        }
    }

    public void OpenGamecenter()
    {
        // Opens the achievement UI through the social data controller, whose icon Initialize
        // loaded.
        ControllerContainer.SocialData.ShowAchievementUi();
    }
}
