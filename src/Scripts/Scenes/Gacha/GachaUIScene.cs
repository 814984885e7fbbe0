/*
 * Drives the chest-opening screen: it shows three chests, picks how each open will be paid for,
 * asks the server for loot and animates the items it gets back. Initialize builds the balancing
 * and timer state, then UpdateUI reads it to set the timers, the ad icon and the three buttons.
 * The open methods check the guards and call GetGachaLootFromServer, whose response handler
 * refreshes inventory, balancing and timers before drawing the UI again. m_gachaInProgress is
 * shared by every open path and stops a second request from starting while one is running. Six
 * currency timers push their remaining seconds into GachaUIDataPackage, and each push redraws the
 * timer row.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Infrastructure;
using Chimera.UI;

/// <summary>
/// Screen controller that is registered in the root registry so other components can find it. Index
/// 0 of m_currentGachaStates is the selected chest, and its int value indexes every three-slot
/// array below.
/// </summary>
public class GachaUIScene : BaseUIScene
{
    /// <summary>
    /// One timer widget per displayed chest slot; slot i shows the chest in
    /// m_currentGachaStates[i].
    /// </summary>
    [SerializeField]
    private GachaTimerUIElement[] m_timerUIElements;
    [SerializeField]
    private GachaFrontUIElement m_TryOnceButton;
    [SerializeField]
    private GachaFrontUIElement m_TryTenButton;
    [SerializeField]
    private GachaFrontUIElement m_TryAgainButton;
    /// <summary>
    /// Shown only when the selected chest has a free ad try left; see CheckIfAdTryIsAvailable.
    /// </summary>
    [SerializeField] 
    private GameObject m_adTryButtonGameObject;
    [SerializeField]
    private Animator m_switchAnimator;
    [SerializeField]
    private Animator m_beforeGachaAnimator;
    [SerializeField]
    private Animator m_afterGachaAnimator;
    /// <summary>
    /// Spawned once per looted item by OnGachaItemsRecieved.
    /// </summary>
    [SerializeField]
    private GameObject m_gachaItemPrefab;
    /// <summary>
    /// Index 0 holds results of five items or fewer and index 1 holds larger results.
    /// CleanUpPreviousGachaItems clears both.
    /// </summary>
    [SerializeField]
    private Transform[] m_gachaItemParents;
    [SerializeField]
    private Animator m_gachaItemAnimator;
    [SerializeField]
    private GameObject m_gachaUIBackButton;
    /// <summary>
    /// Seconds to wait after the item panel starts showing before the first item is spawned.
    /// </summary>
    [SerializeField]
    private float m_gachaItemsDelay = 1.0f;

    /// <summary>
    /// Slot 0 is the selected chest, and UpdateUI overwrites slots 1 and 2 from it. The array
    /// always has three entries, so Length checks against it pass.
    /// </summary>
    private readonly GachaChestType[] m_currentGachaStates = { GachaChestType.Bronze, GachaChestType.Gold, GachaChestType.Silver };

    /// <summary>
    /// Free-try cost subtypes, indexed by (int)chest type; they must stay in the same order as
    /// m_freeAdTryCostTypes and the balancing array.
    /// </summary>
    private readonly InventorySubType[] m_freeTryCostTypes = {
        InventorySubType.bronzechest_tryonce_cost1,
        InventorySubType.silverchest_tryonce_cost1,
        InventorySubType.goldchest_tryonce_cost1
    };
    private readonly InventorySubType[] m_freeAdTryCostTypes = {
        InventorySubType.bronzechest_freetry_ad_cost,
        InventorySubType.silverchest_freetry_ad_cost,
        InventorySubType.goldchest_freetry_ad_cost
    };

    /// <summary>
    /// Only silver and gold have an ad usage type, so OpenGacha refuses an ad open for any other
    /// chest type.
    /// </summary>
    private Dictionary<ChestType, FyberAdRewardsServiceImpl.AdUsageType> m_chestToAdTypeMapper = new Dictionary<ChestType, FyberAdRewardsServiceImpl.AdUsageType>()
    {
        {ChestType.SILVER, FyberAdRewardsServiceImpl.AdUsageType.AD_SilverchestFreetry },
        {ChestType.GOLD , FyberAdRewardsServiceImpl.AdUsageType.AD_GoldchestFreetry}
    };
    
    /// <summary>
    /// Cost subtype chosen for the single open when the buttons were last refreshed.
    /// OnSuccessfulGachaResponse uses it to refresh the matching resource bar; enum_check_default
    /// means a free open or no match.
    /// </summary>
    private InventorySubType m_currentOpenOnceCost;
    /// <summary>
    /// Same as m_currentOpenOnceCost for the ten-open button. It is enum_check_default when the
    /// chest has no OpenTenCost.
    /// </summary>
    private InventorySubType m_currentOpenTenCost;
    private int m_currentGachaId;
    private GachaBalancingData m_currentGachaBalancing;
    /// <summary>
    /// True when the last successful open requested more than one item; it sets the amount used by
    /// try-again (10 or 1).
    /// </summary>
    private bool m_lastOpeningWasSpreeChest;
    private ResourcesUIElement m_resourcesUIElement;
    private GachaUIDataPackage m_gachaUIDataPackage;
    private SacWebClient m_webClient;
    /// <summary>
    /// Cached diamond count that PlayerGotEnoughDiamonds refreshes. If no diamond entry is found,
    /// the earlier value stays.
    /// </summary>
    private int m_diamondsInInventory;
    /// <summary>
    /// Set when a request or ad begins and cleared by the response, the failure path, the ad-cancel
    /// path, the spinner callback or the end of item spawning. While it is set, every open entry
    /// point returns early.
    /// </summary>
    private bool m_gachaInProgress;
    /// <summary>
    /// Holds counts for every currency that counts as a key. Only subtypes already listed here are
    /// updated from inventory, and GetCurrentKeyCost treats any cost key listed here as a key cost.
    /// </summary>
    private readonly Dictionary<InventorySubType, int> m_gachaKeyAmounts = new Dictionary<InventorySubType, int>()
    {
        {InventorySubType.key_bronze, 0},
        {InventorySubType.key_silver, 0 },
        {InventorySubType.key_gold, 0 },
        {InventorySubType.key_border1, 0 },
        {InventorySubType.key_border2, 0 },
        {InventorySubType.key_border3, 0 },
        {InventorySubType.key_border4, 0 },
        {InventorySubType.key_border5, 0 },
        {InventorySubType.key_border6, 0 },
        {InventorySubType.key_border7, 0 },
        {InventorySubType.key_border8, 0 },
        {InventorySubType.key_border9, 0 },
        {InventorySubType.key_border10, 0 },
        {InventorySubType.bronzechest_tryonce_cost1_1, 0},
        {InventorySubType.bronzechest_tryonce_cost1_2, 0}
    };
    /// <summary>
    /// Six entries, one per chest per free or ad try, built by InitializeGachaUiData. Lookups use
    /// Find by subtype and dereference the result without a null check.
    /// </summary>
    private readonly List<TimerData> m_timerDataList = new List<TimerData>();
    private bool m_timerUpdatedInitialy;

    /// <summary>
    /// Latest remaining time per cost subtype, plus the balancing data indexed by chest id.
    /// </summary>
    private class GachaUIDataPackage
    {
        public Dictionary<InventorySubType, TimeSpan> GachaTimer = new Dictionary<InventorySubType, TimeSpan>();
        /// <summary>
        /// The constructor replaces this three-slot default with the array it is given.
        /// </summary>
        public GachaBalancingData[] CurrentGachaBalancingData = new GachaBalancingData[3];

        public GachaUIDataPackage(GachaBalancingData[] currentGachaBalancingData)
        {
            CurrentGachaBalancingData = currentGachaBalancingData;
        }

        public void UpdateTimer(InventorySubType inventorySubType, TimeSpan timeSpan)
        {
            GachaTimer[inventorySubType] = timeSpan;
        }
    }
    
    /// <summary>
    /// Looked up from the registry on every access, so it can be null if no GachaScene is
    /// registered; most callers check.
    /// </summary>
    private GachaScene m_gachaScene
    {
        get { return m_root.Registry.GetMonoBehaviour<GachaScene>(); }
    }

    private GachaChestRotator m_gachaChestRotator
    {
        get { return m_root.Registry.GetMonoBehaviour<GachaChestRotator>(); }
    }

    private class TimerData
    {
        public Action<int> UpdateTimerAction;
        public InventorySubType InventorySubType;
        public CurrencyTimer CurrencyTimer;

        public TimerData(Action<int> updateTimerAction, InventorySubType inventorySubType, CurrencyTimer currencyTimer)
        {
            UpdateTimerAction = updateTimerAction;
            InventorySubType = inventorySubType;
            CurrencyTimer = currencyTimer;
        }
    }

    /// <summary>
    /// Returns slot 0, which is the chest the player has selected.
    /// </summary>
    public GachaChestType CurrentActiveGachaChest
    {
        get { return m_currentGachaStates.Length == 0 ? GachaChestType.None : m_currentGachaStates[0]; }
    }

    /// <summary>
    /// Cleans up old loot whenever this UI is added, and resets the chest and back-button state
    /// when it starts being removed. Without that reset, the chest animation could stay open.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
        m_uiChild.AddStarted.AddListener(() =>
        {
            StartCoroutine(CleanUpPreviousGachaItems());
        });
        m_uiChild.RemoveStarted.AddListener(VerifyGachaUiState);
    }

	/// <summary>
	/// The web client is only assigned when a root exists; GetGachaLootFromServer uses it without a
	/// check.
	/// </summary>
	protected override void Start()
    {
        base.Start();
        if (m_root != null)
        {
            m_webClient = DIContainer.SACWebClient;
        }
    }

    /// <summary>
    /// Timers are detached before the camp scene loads so their callbacks no longer reach this
    /// screen.
    /// </summary>
    public void CloseGachaUI(string previousStateName)
    {
        DeRegisterTimer();
        m_root.SACUiLoader.LoadCamp(previousStateName);
    }

    /// <summary>
    /// Removes the callbacks added in InitializeGachaUiData. It only covers the entries in
    /// m_timerDataList at the time of the call.
    /// </summary>
    public void DeRegisterTimer()
    {
        foreach (var timerData in m_timerDataList)
        {
            timerData.CurrencyTimer.RemoveTimerChangeAction(timerData.UpdateTimerAction);
            timerData.CurrencyTimer.RemoveTimerFinishedAction(UpdateUI);
        }
    }

    /// <summary>
    /// Order matters: the selected chest is reset to Bronze, the package and timers are built,
    /// elapsed times are seeded, and only then does UpdateUI read all of them.
    /// </summary>
    public void Initialize()
    {
        if (m_resourcesUIElement == null)
        {
            m_resourcesUIElement = m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();
        }

        m_currentGachaStates[0] = GachaChestType.Bronze;

        InitializeGachaUiData();
        InitializeGachaTimerDataPackage();
        UpdateUI();
    }

    /// <summary>
    /// Recomputes the side chests from the selected one and then redraws timers, the ad button, the
    /// three buttons and their tooltips. The try-again button uses the ten-open cost when the last
    /// open was a spree.
    /// </summary>
    private void UpdateUI()
    {
        if (m_currentGachaStates.Length < 3)
        {
            DebugLog.Error(GetType(), "UpdateUI m_currentGachaStates.Length <3");
            return;
        }
        
        m_currentGachaId = (int)m_currentGachaStates[0];
        // Rotates the other two slots around the selected id. For id 1: second is (1+2)%3 = 0 and
        // third is (1+1)%3 = 2; for id 0: second is 2 and third is 1.
        GachaChestType secondChest = (GachaChestType)((m_currentGachaId + 2) % 3);
        GachaChestType thirdChest = (GachaChestType)((m_currentGachaId + 1) % 3);
        m_currentGachaStates[1] = secondChest;
        m_currentGachaStates[2] = thirdChest;

        m_currentGachaBalancing = m_gachaUIDataPackage.CurrentGachaBalancingData[m_currentGachaId];
        UpdateTimer();
        m_adTryButtonGameObject.SetActive(CheckIfAdTryIsAvailable(m_currentGachaId));
        UpdateGachaButtonStates(m_TryOnceButton, false);
        UpdateGachaButtonStates(m_TryTenButton, true);
        UpdateGachaButtonStates(m_TryAgainButton, m_lastOpeningWasSpreeChest);

        m_TryOnceButton.SetTooltipState(m_currentGachaBalancing, false);
        m_TryTenButton.SetTooltipState(m_currentGachaBalancing, true);
        m_TryAgainButton.SetTooltipState(m_currentGachaBalancing, m_lastOpeningWasSpreeChest);
    }

    /// <summary>
    /// Called when the screen starts closing. It leaves the chest closed, lets the chest rotate
    /// again and re-enables back navigation, whatever state the open sequence had reached.
    /// </summary>
    private void VerifyGachaUiState()
    {
        if (m_gachaScene != null && m_gachaScene.GachaChestAnimator.Length > m_currentGachaId &&
            m_gachaScene.GachaChestAnimator[m_currentGachaId] != null &&
            m_gachaScene.GachaChestAnimator[m_currentGachaId].GetBool("OpenGacha"))
        {
            m_gachaScene.GachaChestAnimator[m_currentGachaId].SetBool("OpenGacha", false);
        }

        if (m_gachaChestRotator != null && m_gachaChestRotator.InteractionBlocked)
        {
            m_gachaChestRotator.InteractionBlocked = false;
        }

        ToggleBackButtonBehaviour(true);
    }

    /// <summary>
    /// For each slot, picks which timer to show for that chest. Gold uses the ad timer and bronze
    /// the free-try timer. Silver uses the ad timer only when it holds more currency than the
    /// free-try timer, so ad 1 and free 0 shows the ad timer, while a tie shows the free one.
    /// </summary>
    private void UpdateTimer()
    {
        for (int i = 0; i < m_timerUIElements.Length; i++)
        {
            // A missing or None slot ends the whole loop, so later slots keep their old display.
            if (m_currentGachaStates.Length <= i || m_currentGachaStates[i] == GachaChestType.None ||
                m_timerUIElements.Length <= i)
            {
                return;
            }

            int currentChestIndex = (int)m_currentGachaStates[i];
            TimeSpan timer = TimeSpan.Zero;
            bool adTry = false;
            TimerData currentTimerData = null;

            if (m_currentGachaStates[i] == GachaChestType.Gold)
            {
                currentTimerData = m_timerDataList.Find(timerData => timerData.InventorySubType == m_freeAdTryCostTypes[currentChestIndex]);
                adTry = true;
            }
            else if (m_currentGachaStates[i] == GachaChestType.Silver) 
            {
                TimerData adTimer = m_timerDataList.Find(timerData => timerData.InventorySubType == m_freeAdTryCostTypes[currentChestIndex]);
                TimerData paidTimer = m_timerDataList.Find(timerData => timerData.InventorySubType == m_freeTryCostTypes[currentChestIndex]);
                adTry = adTimer.CurrencyTimer.GetCurrentCurrencyValue() > paidTimer.CurrencyTimer.GetCurrentCurrencyValue();
                currentTimerData = adTry ? adTimer : paidTimer;
            }
            else
            {
                currentTimerData = m_timerDataList.Find(timerData => timerData.InventorySubType == m_freeTryCostTypes[currentChestIndex]);
                adTry = false;
            }

            if (m_gachaUIDataPackage != null)
            {
                // If no time was stored for the subtype, timer stays TimeSpan.Zero.
                m_gachaUIDataPackage.GachaTimer.TryGetValue(adTry ? m_freeAdTryCostTypes[currentChestIndex] : m_freeTryCostTypes[currentChestIndex], out timer);
            }

            // The second argument is true when the chosen timer has no try left (value below 1).
            m_timerUIElements[i].UpdateTimer(timer, currentTimerData.CurrencyTimer.GetCurrentCurrencyValue() < 1);
            m_timerUIElements[i].SetAdIconActive(CheckIfAdTryIsAvailable(currentChestIndex));
        }
    }
    
    /// <summary>
    /// Chooses the payment shown on one button in fixed priority: free try, then key, then gold,
    /// then diamond. Each check that succeeds has already switched the button's display. The chosen
    /// subtype is stored for the later resource-bar refresh.
    /// </summary>
    private void UpdateGachaButtonStates(GachaFrontUIElement gachaFrontUiElement, bool useOpenTenCost)
    {
        if (useOpenTenCost)
        {
            // Chests without an OpenTenCost hide the ten button and record no ten cost.
            gachaFrontUiElement.ToggleVisibility(m_currentGachaBalancing.OpenTenCost != null);
            if (m_currentGachaBalancing.OpenTenCost == null)
            {
                m_currentOpenTenCost = InventorySubType.enum_check_default;
                return;
            }
        }
        else
        {
            gachaFrontUiElement.ToggleVisibility(true);
        }

        Dictionary<InventorySubType, int> activeCosts = useOpenTenCost ? m_currentGachaBalancing.OpenTenCost : m_currentGachaBalancing.Cost;
        InventorySubType costType = InventorySubType.enum_check_default;

        
        if(CheckAndUpdateButtonForFreeTry(gachaFrontUiElement, activeCosts))
        {
            costType = InventorySubType.enum_check_default;
        }
        else if (CheckAndUpdateButtonForKeyTry(gachaFrontUiElement, activeCosts))
        {
            costType = GetCurrentKeyCost(activeCosts).Key;
        }
        else if (CheckAndUpdateButtonForGoldTry(gachaFrontUiElement, activeCosts))
        {
            costType = InventorySubType.gold;
        }
        else if (CheckAndUpdateButtonForDiamondTry(gachaFrontUiElement, activeCosts))
        {
            costType = InventorySubType.diamond;
        }

        if (useOpenTenCost)
        {
            m_currentOpenTenCost = costType;
        }
        else
        {
            m_currentOpenOnceCost = costType;
        }
    }

    /// <summary>
    /// Copies current currency values into m_gachaKeyAmounts for tracked subtypes only; untracked
    /// currencies are ignored.
    /// </summary>
    private void UpdateCurrentGachaKeyCounts()
    {
        var currencies = m_root.Inventory.GetInventoryByType(InventoryType.currency);
        foreach (InventoryData data in currencies)
        {
            if (m_gachaKeyAmounts.ContainsKey((InventorySubType)data.Subtype))
            {
                m_gachaKeyAmounts[(InventorySubType) data.Subtype] = data.Value;
            }
        }
    }

    public void OpenAdGacha()
    {
        OpenGacha(false, true);
    }

    public void OpenRegularGacha(bool openTenAtOnce)
    {
        OpenGacha(openTenAtOnce, false);
    }

    /// <summary>
    /// An ad open needs a mapped ad type for the current chest; otherwise it only logs a warning. A
    /// regular open passes adUsageType none and asks for the diamond check.
    /// </summary>
    private void OpenGacha(bool openTenAtOnce, bool showAd)
    {
        FyberAdRewardsServiceImpl.AdUsageType adUsageType = FyberAdRewardsServiceImpl.AdUsageType.none;
        if (showAd && !m_chestToAdTypeMapper.TryGetValue(m_currentGachaBalancing.ChestType, out adUsageType))
        {
            DebugLog.Warn($"Gacha was not opened, because there is no AdUsageType defined for the ChestType: {m_currentGachaBalancing.ChestType}");
        }
        else
        {
            ValidateAndOpenGacha(openTenAtOnce, showAd == false, adUsageType);
        }
    }

    /// <summary>
    /// Guards run in order: an open already running or the chest rotating returns silently, then
    /// inventory space for 10 or 1 items, then diamonds. Each failed guard after the first gives
    /// back the back button.
    /// </summary>
    private void ValidateAndOpenGacha(bool openTenAtOnce, bool checkDiamond, FyberAdRewardsServiceImpl.AdUsageType adUsageType = FyberAdRewardsServiceImpl.AdUsageType.none)
    {
        if (m_gachaInProgress || m_gachaChestRotator.IsRotating)
        {
            return;
        }

        // Inventory space is checked for the full batch size, so a ten open needs room for 10
        // items.
        if (!ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity(openTenAtOnce ? 10 : 1, "Menu_Gacha"))
        {
            ToggleBackButtonBehaviour(true);
            return;
        }

        if (checkDiamond && !PlayerGotEnoughDiamonds(openTenAtOnce))
        {
            ToggleBackButtonBehaviour(true);
            return;
        }

        m_gachaInProgress = true;

        if (adUsageType != FyberAdRewardsServiceImpl.AdUsageType.none)
        {
            // Music stops while the ad plays and resumes whatever the outcome. Only a finished ad
            // requests loot, passing the ad type name as the ad id; a cancelled ad clears the
            // in-progress flag.
            DIContainer.GetAdRewardsService().ShowAd(() => { m_root.AudioManager.StopMusic(); }, delegate(bool adFinished)
            {
                m_root.AudioManager.ResumeMusic();
                if (adFinished)
                {
                    GetGachaLootFromServer(m_currentGachaBalancing.NameId, openTenAtOnce ? 10 : 1, adUsageType.ToString());
                }
                else
                {
                    m_gachaInProgress = false;
                }
            });
        }
        else
        {
            GetGachaLootFromServer(m_currentGachaBalancing.NameId, openTenAtOnce ? 10 : 1);
        }
      
    }

    /// <summary>
    /// Repeats the last open with the same size. Unlike the first open, the diamond check always
    /// runs here, and the button state it reads comes from the try-again button while the result
    /// panel is showing.
    /// </summary>
    public void OpenGachaAgain()
    {
        if (m_gachaInProgress || m_gachaChestRotator.IsRotating)
        {
            return;
        }

        m_resourcesUIElement.RefreshResourceBar();
        
        if (!ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity(m_lastOpeningWasSpreeChest ? 10 : 1, "Menu_Gacha"))
        {
            ToggleBackButtonBehaviour(true);
            // Running out of space here also clears the shown loot, because the result panel would
            // otherwise stay up with no new open.
            StartCoroutine(CleanUpPreviousGachaItems());
            return;
        }

        if (!PlayerGotEnoughDiamonds(m_lastOpeningWasSpreeChest))
        {
            ToggleBackButtonBehaviour(true);
            return;
        }

        m_gachaInProgress = true;

        StartCoroutine(OpenGachaAgainNumerator());
    }

    /// <summary>
    /// Hides the results and starts the cleanup, then closes the chest and waits for the length of
    /// the chest animator's current state before asking the server again.
    /// </summary>
    private IEnumerator OpenGachaAgainNumerator()
    {
        m_afterGachaAnimator.SetTrigger("Hide");
        // Cleanup collects only the items that exist now and destroys them after its delay, so
        // items from the new request are not caught by it.
        StartCoroutine(CleanUpPreviousGachaItems());

        Animator currentChestAnimator = m_gachaScene.GachaChestAnimator[m_currentGachaId];
        if (currentChestAnimator != null)
        {
            currentChestAnimator.SetBool("OpenGacha", false);
            float currentAnimationLength = currentChestAnimator.GetCurrentAnimatorStateInfo(0).length;
            yield return new WaitForSeconds(currentAnimationLength);
            GetGachaLootFromServer(m_currentGachaBalancing.NameId, m_lastOpeningWasSpreeChest ? 10 : 1);
        }
    }

    /// <summary>
    /// Does nothing unless the current chest is shown open, so repeated close presses have no
    /// effect.
    /// </summary>
    public void CloseGacha()
    {
        if (m_gachaScene == null || m_gachaScene.GachaChestAnimator[m_currentGachaId] == null ||
            m_gachaScene.GachaChestAnimator[m_currentGachaId].GetBool("OpenGacha") == false)
        {
            return;
        }

        m_resourcesUIElement.RefreshResourceBar();
        ToggleBackButtonBehaviour(true);
        StartCoroutine(CloseGachaNumerator());
    }

    /// <summary>
    /// true shows the back button and lets the UI stack handle back; false hides it and blocks back
    /// while a request is running.
    /// </summary>
    private void ToggleBackButtonBehaviour(bool value)
    {
        ControllerContainer.UiStack.BlockBackBehaviour = !value;
        m_gachaUIBackButton.SetActive(value);
    }

    /// <summary>
    /// The 0.25-second wait lets the result panel start hiding before the pre-open panel shows
    /// again.
    /// </summary>
    private IEnumerator CloseGachaNumerator()
    {
        if (m_gachaScene != null)
        {
            m_gachaScene.GachaChestAnimator[m_currentGachaId].SetBool("OpenGacha", false);   
        }

        m_afterGachaAnimator.SetTrigger("Hide");

        yield return new WaitForSeconds(0.25f);

        m_beforeGachaAnimator.SetTrigger("Show");

        StartCoroutine(CleanUpPreviousGachaItems());

        if (m_gachaChestRotator != null)
        {
            m_gachaChestRotator.InteractionBlocked = false;
        }
    }

    /// <summary>
    /// Opens the chest, blocks rotation, swaps the panels and then spawns one item every 0.1
    /// seconds. The in-progress flag is only cleared after the last item, so ten items take about
    /// m_gachaItemsDelay plus one second.
    /// </summary>
    private IEnumerator OnGachaItemsRecieved(List<InventoryData> gachaItems)
    {
        if (m_gachaScene != null)
        {
            m_gachaScene.GachaChestAnimator[m_currentGachaId].SetBool("OpenGacha", true);
        }

        if (m_gachaChestRotator != null)
        {
            m_gachaChestRotator.InteractionBlocked = true;
        }

        if (m_beforeGachaAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            m_beforeGachaAnimator.SetTrigger("Hide");
        }
        m_gachaItemAnimator.SetTrigger("Show");

        yield return new WaitForSeconds(m_gachaItemsDelay);

        foreach (InventoryData gachaItem in gachaItems)
        {
            GameObject gachaItemGameObject = Instantiate(m_gachaItemPrefab);
            // The whole batch shares one parent: six or more items use parent 1, five or fewer use
            // parent 0.
            int gachaItemParentIndex = gachaItems.Count > 5 ? 1 : 0;
            gachaItemGameObject.transform.SetParent(m_gachaItemParents[gachaItemParentIndex]);
            gachaItemGameObject.transform.localPosition = Vector3.zero;
            gachaItemGameObject.transform.localScale = Vector3.one;
            GachaItemUIElement gachaItemUi = gachaItemGameObject.GetComponent<GachaItemUIElement>();
            if (gachaItemUi != null)
            {
                gachaItemUi.Initialize(gachaItem);
            }
            yield return new WaitForSeconds(0.1f);
        }

        m_afterGachaAnimator.SetTrigger("Show");
        m_gachaInProgress = false;
    }

    /// <summary>
    /// Stores the new selection at once but redraws 0.5 seconds later, after the switch animation
    /// has started.
    /// </summary>
    public void SetCurrentGachaChest(GachaChestType gachaChest)
    {
        if (m_switchAnimator == null)
        {
            DebugLog.Error(GetType(), "Switch animator has not been assigned!");
            return;
        }

        if (m_currentGachaStates.Length > 0)
        {
            m_currentGachaStates[0] = gachaChest;
        }

        m_switchAnimator.SetTrigger("SwitchChests");
        m_root.CallDelayed(0.5f, UpdateUI);
    }

    /// <summary>
    /// Returns the first cost entry that is a tracked key, in the dictionary's enumeration order.
    /// With no key cost it returns (enum_check_default, 0).
    /// </summary>
    private KeyValuePair<InventorySubType, int> GetCurrentKeyCost(Dictionary<InventorySubType, int> gachaBalancingCosts)
    {
        KeyValuePair<InventorySubType, int> currentKeyCost = new KeyValuePair<InventorySubType, int>(
            InventorySubType.enum_check_default, 0);
        foreach (KeyValuePair<InventorySubType, int> cost in gachaBalancingCosts)
        {
            if (m_gachaKeyAmounts.ContainsKey(cost.Key))
            {
                currentKeyCost = cost;
                break;
            }
        }
        return currentKeyCost;
    }

    /// <summary>
    /// Works out whether this open is paid in diamonds from the button's current cost type. The
    /// once or ten button is used while the result panel is hidden, and the try-again button
    /// otherwise. Opens not paid in diamonds, or costs without a diamond entry, always pass.
    /// </summary>
    private bool PlayerGotEnoughDiamonds(bool openTenAtOnce)
    {
        InventoryData diamondData = m_root.Inventory.GetInventoryByType(InventoryType.currency)
            .Find(inventoryData => inventoryData.Subtype == (int) InventorySubType.diamond);
        if (diamondData != null)
        {
            m_diamondsInInventory = diamondData.Value;
        }

        bool hasMoney = false;
        bool costIsUsingDiamonds = false;

        if (m_afterGachaAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
        {
            costIsUsingDiamonds = openTenAtOnce
                ? m_TryTenButton.GachaCostType == GachaCostType.Diamond
                : m_TryOnceButton.GachaCostType == GachaCostType.Diamond;
        }
        else
        {
            costIsUsingDiamonds = m_TryAgainButton.GachaCostType == GachaCostType.Diamond;
        }

        Dictionary<InventorySubType, int> costs = openTenAtOnce
            ? m_currentGachaBalancing.OpenTenCost
            : m_currentGachaBalancing.Cost;

        int diamondCost = 0;

        if (costIsUsingDiamonds)
        {
            // Example: a cost of 300 with 250 held gives false; with 300 held it passes.
            if (costs.TryGetValue(InventorySubType.diamond, out diamondCost))
            {
                hasMoney = m_diamondsInInventory >= diamondCost;
            }
            else
            {
                hasMoney = true;
            }
        }
        else
        {
            hasMoney = true;
        }


        if (!hasMoney)
        {
            // The popup names the missing diamonds and the chest's localized title, and passes
            // CloseGacha as its callback.
            DIContainer.PopupService.DisplayMissingCurrencyPopup(
                new KeyValuePair<InventorySubType, float>(InventorySubType.diamond, diamondCost),
                m_diamondsInInventory,
                DIContainer.LocaService.Tr("txt_treasure_" + m_currentGachaBalancing.ChestType.ToString().ToLower()),
                m_uiRoot.CurrentState, false, null, CloseGacha);
        }

        return hasMoney;
    }

    /// <summary>
    /// True only when the chest's balancing names a valid ad subtype and its ad timer still holds
    /// at least one try. Missing package or balancing data gives false.
    /// </summary>
    private bool CheckIfAdTryIsAvailable(int gachaId)
    {
        if (m_gachaUIDataPackage == null || m_timerDataList == null ||
            m_gachaUIDataPackage.CurrentGachaBalancingData[gachaId] == null)
        {
            return false;
        }

        bool adCostSpecified = m_gachaUIDataPackage.CurrentGachaBalancingData[gachaId].ValidAdSubType !=
                               InventorySubType.enum_check_default;
        TimerData adTimerData =
            m_timerDataList.Find(timerData => timerData.InventorySubType == m_freeAdTryCostTypes[gachaId]);
        return adTimerData.CurrencyTimer.GetCurrentCurrencyValue() > 0 && adCostSpecified;
    }

    /// <summary>
    /// Free only when the cost lists this chest's free-try subtype and its timer holds at least one
    /// try; the button then shows a zero cost.
    /// </summary>
    private bool CheckAndUpdateButtonForFreeTry(GachaFrontUIElement gachaFrontUiElement, Dictionary<InventorySubType, int> costDictionary)
    {
        bool actionPossible = false;
        bool freeTryAvailable = costDictionary.ContainsKey(m_freeTryCostTypes[m_currentGachaId]);
        TimerData tryTimer = m_timerDataList.Find(timerData => timerData.InventorySubType == m_freeTryCostTypes[m_currentGachaId]);
        if (tryTimer.CurrencyTimer.GetCurrentCurrencyValue() > 0 && freeTryAvailable)
        {
            gachaFrontUiElement.SwitchStateAndUpdate(GachaCostType.Free, 0, string.Empty);
            actionPossible = true;
        }
        return actionPossible;
    }

    /// <summary>
    /// Refreshes key counts first, so the comparison uses current inventory. A cost with no key
    /// gives enum_check_default, which is not tracked, so the check fails.
    /// </summary>
    private bool CheckAndUpdateButtonForKeyTry(GachaFrontUIElement gachaFrontUiElement, Dictionary<InventorySubType, int> costDictionary)
    {
        bool actionPossible = false;
        UpdateCurrentGachaKeyCounts();
        KeyValuePair<InventorySubType, int> keyCost = new KeyValuePair<InventorySubType, int>(InventorySubType.enum_check_default, 0);
        int currentHeldKeys = 0;
        if (m_currentGachaBalancing != null && costDictionary.Count > 0)
        {
            keyCost = GetCurrentKeyCost(costDictionary);
        }
        if (m_gachaKeyAmounts.TryGetValue(keyCost.Key, out currentHeldKeys) && currentHeldKeys >= keyCost.Value)
        {
            gachaFrontUiElement.SwitchStateAndUpdate(GachaCostType.Key, keyCost.Value, keyCost.Key.ToString());
            actionPossible = true;
        }
        return actionPossible;
    }

    /// <summary>
    /// Needs a gold entry in inventory, a gold price in the cost and enough gold to cover it.
    /// </summary>
    private bool CheckAndUpdateButtonForGoldTry(GachaFrontUIElement gachaFrontUiElement, Dictionary<InventorySubType, int> costDictionary)
    {
        bool actionPossible = false;
        int goldCost = 0;
        var goldCurrency = m_root.Inventory.GetInventoryByType(InventoryType.currency).Find(currency => currency.Subtype == (int)InventorySubType.gold);
        if (goldCurrency != null && costDictionary.TryGetValue(InventorySubType.gold, out goldCost) && goldCurrency.Value >= goldCost)
        {
            gachaFrontUiElement.SwitchStateAndUpdate(GachaCostType.Gold, goldCost, string.Empty);
            actionPossible = true;
        }
        return actionPossible;
    }

    /// <summary>
    /// Only checks that the cost includes diamonds; the balance is checked later by
    /// PlayerGotEnoughDiamonds.
    /// </summary>
    private bool CheckAndUpdateButtonForDiamondTry(GachaFrontUIElement gachaFrontUiElement, Dictionary<InventorySubType, int> costDictionary)
    {
        bool actionPossible = false;
        
        int diamondCost = 0;
        if (costDictionary.TryGetValue(InventorySubType.diamond, out diamondCost))
        {
            gachaFrontUiElement.SwitchStateAndUpdate(GachaCostType.Diamond, diamondCost, string.Empty);
            actionPossible = true;
        }
        return actionPossible;
    }
    
    /// <summary>
    /// Hides the item panel unless it is already hidden and removes effects at once. Destruction
    /// waits 0.25 seconds so the hide can play. Only the children present before the wait are
    /// destroyed.
    /// </summary>
    private IEnumerator CleanUpPreviousGachaItems()
    {
        AnimatorStateInfo itemParentAnimatorStateInfo = m_gachaItemAnimator.GetCurrentAnimatorStateInfo(0);
        if (!itemParentAnimatorStateInfo.IsName("Visibility.Hidden"))
        {
            m_gachaItemAnimator.SetTrigger("Hide");
        }

        List<GameObject> gameObjectsToDestroy = new List<GameObject>();

        foreach (Transform itemParent in m_gachaItemParents)
        {
            foreach (Transform child in itemParent.transform)
            {
                GachaItemUIElement gachaItemUi = child.GetComponent<GachaItemUIElement>();
                // Each child is assumed to carry a GachaItemUIElement; one without it would throw
                // here.
                gachaItemUi.RemoveSpecialFx();
                gameObjectsToDestroy.Add(child.gameObject);
            }
        }

        yield return new WaitForSeconds(0.25f);
        
        for (int gameObjectIndex = 0; gameObjectIndex < gameObjectsToDestroy.Count; gameObjectIndex++)
        {
            m_root.ReparentAndDestroy(gameObjectsToDestroy[gameObjectIndex]);
        }
    }

    /// <summary>
    /// Shows the spinner and sends the request with the character id, chest id, amount and optional
    /// ad id. The callback locks back navigation while the result is handled. Any amount above 1 is
    /// treated as a spree.
    /// </summary>
    public void GetGachaLootFromServer(string gachaChestId, int amount, string adId = "")
    {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        m_webClient.Gacha(response =>
        {
            ToggleBackButtonBehaviour(false);
            m_root.HideLoadingSpinner();
            if (response != null && response.Result == RESTResultEnum.RESTResult_OK)
            {
                OnSuccessfulGachaResponse(response, amount > 1);
            }
            else
            {
                OnFailGachaResponse(response);
            }
        }, m_root.Character.GetFullCharacterData().CharacterId, gachaChestId, amount, adId);

        // Clears the in-progress flag through the spinner's animation callback, separate from the
        // response callback.
        m_root.WaitForElementVisibleByAnimation("Element_LoadingSpinner",
            () => { m_gachaInProgress = false; });
    }

    /// <summary>
    /// Restores the pre-open panel if it was hidden, unlocks back and the in-progress flag, then
    /// shows a balancing error for an outdated-balancing result and a server error for anything
    /// else, including a null response.
    /// </summary>
    private void OnFailGachaResponse(GachaResponseDto response = null)
    {
        if (m_beforeGachaAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
        {
            m_beforeGachaAnimator.SetTrigger("Show");
        }
        ToggleBackButtonBehaviour(true);
        m_gachaInProgress = false;
        string errorLocaIdent = string.Empty;
        if (response != null && response.Result == RESTResultEnum.RESTResult_BalancingOutdated)
        {
            errorLocaIdent = "txt_balancing_error";
        }
        else
        {
            errorLocaIdent = "txt_server_error";
        }

        DIContainer.PopupService.DisplayNotificationPopup(errorLocaIdent);
    }

    /// <summary>
    /// Applies the result in this order: inventory, resource bar for the recorded cost, fresh
    /// balancing, loot animation, character stats, timers and events. UpdateUI runs last so the
    /// buttons reflect the new inventory and timers.
    /// </summary>
    private void OnSuccessfulGachaResponse(GachaResponseDto response, bool wasSpreeChest)
    {
        if (response.InventoryBlob != null && response.InventoryBlob.Length > 0)
        {
            var inventoryDatas = DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob);
            m_root.Inventory.ReceiveInitialUpdate(inventoryDatas, false);
        }

        // Uses the cost type chosen when the buttons were last drawn, before this response changed
        // anything.
        InventorySubType activeCost = wasSpreeChest ? m_currentOpenTenCost : m_currentOpenOnceCost;

        if (activeCost != InventorySubType.enum_check_default)
        {
            m_resourcesUIElement.RefreshResourceBarByType(activeCost);
        }

        m_gachaUIDataPackage.CurrentGachaBalancingData = ControllerContainer.GachaData.GetCurrentGachaChestIds();
        m_currentGachaBalancing = m_gachaUIDataPackage.CurrentGachaBalancingData[m_currentGachaId];

        if (response.GachaLootBlob != null && response.GachaLootBlob.Length > 0)
        {
            List<InventoryData> gachaItems = DIContainer.InventoryBlobHelper.ToInventoryList(response.GachaLootBlob);
            StartCoroutine(OnGachaItemsRecieved(gachaItems));
        }

        if (response.Character != null)
        {
            // Opened counts are read before and after the character update so the tracker gets
            // both values for each chest type.
            int bronzeAmount = GetGachaAmount(ChestType.BRONZE);
            int silverAmount = GetGachaAmount(ChestType.SILVER);
            int goldAmount = GetGachaAmount(ChestType.GOLD);
            m_root.Character.UpdateCharacterData(response.Character, false);
            int updatedBronzeAmount = GetGachaAmount(ChestType.BRONZE);
            int updatedSilverAmount = GetGachaAmount(ChestType.SILVER);
            int updatedGoldAmount = GetGachaAmount(ChestType.GOLD);
            ControllerContainer.UpsightController.CheckGachaAmount(UpsightScope.player_gacha_bronze_chestamount_10, bronzeAmount, updatedBronzeAmount);
            ControllerContainer.UpsightController.CheckGachaAmount(UpsightScope.player_gacha_silver_chestamount_10, silverAmount, updatedSilverAmount);
            ControllerContainer.UpsightController.CheckGachaAmount(
                UpsightScope.player_gacha_gold_chestamount_10,
                goldAmount, updatedGoldAmount);
        }

        // Every timer refetches from the updated character so used free or ad tries show at once.
        foreach (var timerData in m_timerDataList)
        {
            timerData.CurrencyTimer.FetchUpdateFromCharacter();
        }

        // Each event fires once per opened chest: ten times for a spree and once otherwise.
        int invokeCount = wasSpreeChest ? 10 : 1;

        if (ControllerContainer.EventRegistry.OnOpenTreasureChest != null)
        {
            for (int i = 0; i < invokeCount; i++)
            {
                ControllerContainer.EventRegistry.OnOpenTreasureChest();
            }
        }

        if (m_currentGachaBalancing.ChestType == ChestType.GOLD && ControllerContainer.EventRegistry.OnOpenGoldTreasureChest != null)
        {
            for (int i = 0; i < invokeCount; i++)
            {                
                ControllerContainer.EventRegistry.OnOpenGoldTreasureChest();
            }
        }

        if (m_currentGachaBalancing.ChestType == ChestType.SILVER && ControllerContainer.EventRegistry.OnOpenSilverTreasureChest != null)
        {
            for (int i = 0; i < invokeCount; i++)
            {
                ControllerContainer.EventRegistry.OnOpenSilverTreasureChest();
            }
        }

        m_gachaUIDataPackage.CurrentGachaBalancingData = ControllerContainer.GachaData.GetCurrentGachaChestIds();
        m_lastOpeningWasSpreeChest = wasSpreeChest;
        UpdateUI();
    }
	
    /// <summary>
    /// Sums every opened-chest entry whose key contains the chest type's name. For GOLD, entries
    /// {"A_GOLD": 3, "GOLD_B": 2, "SILVER": 4} give 5.
    /// </summary>
    private int GetGachaAmount(ChestType chestType)
    {
        int count = 0;
        Dictionary<string, int> openedGachaSortedByCategories = m_root.Character.GetFullCharacterData().CharacterStatsData.OpenedGacha;
        if (openedGachaSortedByCategories != null)
        {
            foreach (KeyValuePair<string, int> gachaEntry in openedGachaSortedByCategories)
            {
                if (gachaEntry.Key.Contains(chestType.ToString()))
                {
                    count += gachaEntry.Value;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Rebuilds the package and the six timers, and attaches a change callback plus a finished
    /// callback that redraws the whole UI. Clearing first keeps a repeated Initialize at six
    /// entries.
    /// </summary>
    private void InitializeGachaUiData()
    {
        m_gachaUIDataPackage = new GachaUIDataPackage(ControllerContainer.GachaData.GetCurrentGachaChestIds());
        m_timerDataList.Clear();
        m_timerDataList.Add(new TimerData(UpdateBronzeFreeTryTimer, InventorySubType.bronzechest_tryonce_cost1, m_root.GetGachaTimer(InventorySubType.bronzechest_tryonce_cost1)));
        m_timerDataList.Add(new TimerData(UpdateBronzeFreeAdTryTimer, InventorySubType.bronzechest_freetry_ad_cost, m_root.GetGachaTimer(InventorySubType.bronzechest_freetry_ad_cost)));
        m_timerDataList.Add(new TimerData(UpdateSilverFreeTryTimer, InventorySubType.silverchest_tryonce_cost1, m_root.GetGachaTimer(InventorySubType.silverchest_tryonce_cost1)));
        m_timerDataList.Add(new TimerData(UpdateSilverFreeAdTryTimer, InventorySubType.silverchest_freetry_ad_cost, m_root.GetGachaTimer(InventorySubType.silverchest_freetry_ad_cost)));
        m_timerDataList.Add(new TimerData(UpdateGoldFreeTryTimer, InventorySubType.goldchest_tryonce_cost1, m_root.GetGachaTimer(InventorySubType.goldchest_tryonce_cost1)));
        m_timerDataList.Add(new TimerData(UpdateGoldFreeAdTryTimer, InventorySubType.goldchest_freetry_ad_cost, m_root.GetGachaTimer(InventorySubType.goldchest_freetry_ad_cost)));
        foreach (TimerData timerData in m_timerDataList)
        {
            timerData.CurrencyTimer.AddTimerChangeAction(timerData.UpdateTimerAction);
            timerData.CurrencyTimer.AddTimerFinishedAction(UpdateUI);
        }
    }

    /// <summary>
    /// Seeds each timer's stored time from its elapsed seconds so UpdateUI has values before the
    /// first change callback arrives.
    /// </summary>
    private void InitializeGachaTimerDataPackage()
    {
        foreach (TimerData timerData in m_timerDataList)
        {
            TimeSpan updatedTimeSpan = TimeSpan.FromSeconds(timerData.CurrencyTimer.GetCurrentlyElapsedTime());
            m_gachaUIDataPackage.UpdateTimer(timerData.InventorySubType, updatedTimeSpan);
        }
    }

    /// <summary>
    /// Each timer callback stores its seconds under its own subtype and redraws only the timer row.
    /// For example, 90 seconds is stored as 00:01:30.
    /// </summary>
    private void UpdateBronzeFreeTryTimer(int timerInSeconds)
    {
        TimeSpan updatedTimeSpan = TimeSpan.FromSeconds(timerInSeconds);
        if (m_gachaUIDataPackage != null)
        {
            m_gachaUIDataPackage.UpdateTimer(InventorySubType.bronzechest_tryonce_cost1, updatedTimeSpan);
        }
        UpdateTimer();
    }

    private void UpdateBronzeFreeAdTryTimer(int timerInSeconds)
    {
        TimeSpan updatedTimeSpan = TimeSpan.FromSeconds(timerInSeconds);
        if (m_gachaUIDataPackage != null)
        {
            m_gachaUIDataPackage.UpdateTimer(InventorySubType.bronzechest_freetry_ad_cost, updatedTimeSpan);
        }
        UpdateTimer();
    }

    private void UpdateSilverFreeTryTimer(int timerInSeconds)
    {
        TimeSpan updatedTimeSpan = TimeSpan.FromSeconds(timerInSeconds);
        if (m_gachaUIDataPackage != null)
        {
            m_gachaUIDataPackage.UpdateTimer(InventorySubType.silverchest_tryonce_cost1, updatedTimeSpan);
        }
        UpdateTimer();
    }

    private void UpdateSilverFreeAdTryTimer(int timerInSeconds)
    {
        TimeSpan updatedTimeSpan = TimeSpan.FromSeconds(timerInSeconds);
        if (m_gachaUIDataPackage != null)
        {
            m_gachaUIDataPackage.UpdateTimer(InventorySubType.silverchest_freetry_ad_cost, updatedTimeSpan);
        }
        UpdateTimer();
    }

    private void UpdateGoldFreeTryTimer(int timerInSeconds)
    {
        TimeSpan updatedTimeSpan = TimeSpan.FromSeconds(timerInSeconds);
        if (m_gachaUIDataPackage != null)
        {
            m_gachaUIDataPackage.UpdateTimer(InventorySubType.goldchest_tryonce_cost1, updatedTimeSpan);
        }
        UpdateTimer();
    }

    /// <summary>
    /// The first call from this timer also runs a full UpdateUI once; the flag is never cleared in
    /// this class, so later calls only redraw timers.
    /// </summary>
    private void UpdateGoldFreeAdTryTimer(int timerInSeconds)
    {
        TimeSpan updatedTimeSpan = TimeSpan.FromSeconds(timerInSeconds);
        if (m_gachaUIDataPackage != null)
        {
            m_gachaUIDataPackage.UpdateTimer(InventorySubType.goldchest_freetry_ad_cost, updatedTimeSpan);
        }
        UpdateTimer();

        if (!m_timerUpdatedInitialy)
        {
            UpdateUI();
            m_timerUpdatedInitialy = true;
        }
    }
}
