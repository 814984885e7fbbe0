/*
 * Shows a popup offering two ways to refill a resource such as stamina, skill points, or limited
 * stage, PvP or dungeon tries: an ad offer on the left blind and a paid offer on the right.
 * Initialize picks the resource type, resolves shop balancing data for every offer once, and fills
 * the header and the blinds with the VIP refills left. PurchaseRefreshOffer picks the ad or paid
 * offer and, for the skills menu, lets local changes be saved first. It then hands over to the
 * BuyRefresh coroutine, which checks currency, waits for UI transitions and either shows an ad or
 * sends the purchase. A successful server response updates inventory, VIP, character, stamina and
 * skill point data and closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;

using Chimera.UI;




using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Shop;
using SAC.Shared.Enums;
using SAC.Shared.Models;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class RefreshPopupUIScene : BaseUIScene
{
    [SerializeField] private TextMeshProUGUI m_headerNameText = null;
    [SerializeField] private TextMeshProUGUI m_headerDescriptionText = null;

    [SerializeField] private RefreshOfferBlind m_leftRefreshOfferBlind = null;
    [SerializeField] private RefreshOfferBlind m_rightRefreshOfferBlind = null;

    /// <summary>
    /// Shown for every type except limited PvP and dungeon tries.
    /// </summary>
    [SerializeField] private GameObject m_vipRefreshInfo = null;
    
    private SkillsUIScene m_skillsUiScene = null;
    private int m_staminaCap = 0;

    /// <summary>
    /// Menu state name of the caller. "Menu_Skills" turns on the skill-saving callback and the
    /// skills refresh after a purchase, and the name is also passed to the missing-currency popup.
    /// </summary>
    private string m_menuStateThatCalled = string.Empty;

    private RefreshPopupType m_refreshPopupTypeTopDisplay = RefreshPopupType.Stamina;
    private bool m_isBalancingInitialized = false;
    /// <summary>
    /// Set only for the skills menu. It receives the continuation that starts the purchase, so
    /// local skill changes are saved first.
    /// </summary>
    private Action<Action> m_onRefreshCallback;
    /// <summary>
    /// Offer stored for that continuation, since the continuation takes no arguments.
    /// </summary>
    private RefreshOfferData m_refreshOfferDataToPurchaseAfterCallback;
    /// <summary>
    /// Offer kept across the ad, because the ad-finished callback only gets a bool.
    /// </summary>
    private RefreshOfferData m_cachedOffer;
    
    public enum RefreshPopupType
    {
        Stamina,
        SkillPoints,
        Gold,

        LimitedStageTries,
        LimitedPvpTries,
        LimitedDungeonTries
    }

    /// <summary>
    /// Each type has one ad offer (true) and one paid offer (false), listed by shop offer id.
    /// Balancing data starts as null and is filled in once. Gold has no entry, so its popup gets a
    /// header but no blinds, and a purchase for it does nothing.
    /// </summary>
    private readonly Dictionary<RefreshPopupType, List<RefreshOfferData>> m_refreshOffers = new Dictionary<RefreshPopupType, List<RefreshOfferData>>()
    {
        { RefreshPopupType.Stamina, new List<RefreshOfferData>() { new RefreshOfferData("StaminaBundleSmall", null, true), new RefreshOfferData("StaminaBundleLarge", null, false) } },
        { RefreshPopupType.SkillPoints, new List<RefreshOfferData>() { new RefreshOfferData("SkillPointsSmall", null, true), new RefreshOfferData("SkillPointsLarge", null, false) } },
        { RefreshPopupType.LimitedStageTries, new List<RefreshOfferData>() { new RefreshOfferData("ReduceLimitedTriesByOne", null, true), new RefreshOfferData("ResetLimitedTries", null, false) } },
        { RefreshPopupType.LimitedPvpTries, new List<RefreshOfferData>() { new RefreshOfferData("ReduceLimitedPvPTriesByOne", null, true), new RefreshOfferData("ResetLimitedPvPTries", null, false) } },
        { RefreshPopupType.LimitedDungeonTries, new List<RefreshOfferData>() { new RefreshOfferData("ReduceLimitedDungeonTriesByOne", null, true), new RefreshOfferData("ResetLimitedDungeonTries", null, false) } }
    };

    private Camp m_camp => m_root.Registry.GetMonoBehaviour<Camp>();

    protected override void Awake()
    {
        base.Awake();

        m_root.Registry.AddMonoBehaviour(this);

        // Camera dragging in the camp is blocked while the popup is shown and released once the
        // popup has been removed.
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
    }

    public void Initialize(RefreshPopupType refreshPopupTypeTopDisplay, string menuStateThatCalled = "")
    {
        HashSet<RefreshPopupType> refreshPopupTypesLimited = new HashSet<RefreshPopupType>()
        {
            RefreshPopupType.LimitedPvpTries,
            RefreshPopupType.LimitedDungeonTries
        };
        if(m_vipRefreshInfo != null)
        {
            m_vipRefreshInfo.SetActive(!refreshPopupTypesLimited.Contains(refreshPopupTypeTopDisplay));
        }

        m_menuStateThatCalled = menuStateThatCalled;
        m_refreshPopupTypeTopDisplay = refreshPopupTypeTopDisplay;
        if (m_menuStateThatCalled == "Menu_Skills")
        {
            if(m_skillsUiScene == null)
            {
                m_skillsUiScene = m_root.Registry.GetMonoBehaviour<SkillsUIScene>();
            }

            // Skill changes are saved before any purchase; PurchaseRefreshOffer passes the
            // purchase in as the continuation.
            m_onRefreshCallback = m_skillsUiScene.SaveLocalSkillChanges;
        }
        else
        {
            m_onRefreshCallback = null;
        }

        // The balancing lookup runs only on first use, so an offer whose data was missing then
        // stays null for the life of this popup.
        if (!m_isBalancingInitialized)
        {
            InitializeRefreshOffer();

            m_isBalancingInitialized = true;
        }

        // Text keys come from the lower-case type name: LimitedStageTries gives
        // refresh_offer_limitedstagetries_name.
        m_headerNameText.text = DIContainer.LocaService.Tr("refresh_offer_" + m_refreshPopupTypeTopDisplay.ToString().ToLower() + "_name");
        m_headerDescriptionText.text = DIContainer.LocaService.Tr("refresh_offer_" + m_refreshPopupTypeTopDisplay.ToString().ToLower() + "_desc");

        List<RefreshOfferData> refreshOfferDatas = new List<RefreshOfferData>();
        if (m_refreshOffers.TryGetValue(refreshPopupTypeTopDisplay, out refreshOfferDatas))
        {
            if (refreshOfferDatas == null || refreshOfferDatas.Count < 1)
            {
                return;
            }

            foreach (RefreshOfferData refreshOfferData in refreshOfferDatas)
            {
                // Offers without balancing data leave their blind as it was.
                if (refreshOfferData.ShopOfferBalancingData != null)
                {
                    InitializeRefreshOffer(refreshOfferData);
                }
            }
        }
    }

    /// <summary>
    /// Each list entry is replaced with a new struct because RefreshOfferData is a value type and
    /// the list indexer returns a copy. The key list is copied before the dictionary is iterated.
    /// </summary>
    private void InitializeRefreshOffer()
    {
        List<RefreshPopupType> popupTypes = new List<RefreshPopupType>(m_refreshOffers.Keys);
        foreach (RefreshPopupType popupType in popupTypes)
        {
            for (int i = 0; i < m_refreshOffers[popupType].Count; i++)
            {
                ShopOfferBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>(m_refreshOffers[popupType][i].ShopOfferNameId);
                if (balancingData != null)
                {
                    m_refreshOffers[popupType][i] = new RefreshOfferData(m_refreshOffers[popupType][i].ShopOfferNameId, balancingData, m_refreshOffers[popupType][i].IsAdOffer);
                }
            }
        }
    }

    private void InitializeRefreshOffer(RefreshOfferData refreshOfferData)
    {
        // The ad offer always goes to the left blind and the paid offer to the right.
        RefreshOfferBlind refreshOfferBlind = refreshOfferData.IsAdOffer ? m_leftRefreshOfferBlind : m_rightRefreshOfferBlind;
        int vipRefillsLeft = GetVipRefillsLeft(refreshOfferData);
        
        refreshOfferBlind.Initialize(refreshOfferData, vipRefillsLeft, m_refreshPopupTypeTopDisplay);
    }

    /// <summary>
    /// Counts the refreshes the player may still use for the displayed type; types not handled
    /// here, such as Gold, get 0.
    /// </summary>
    private int GetVipRefillsLeft(RefreshOfferData refreshOfferData)
    {
        int refreshesLeft = 0;

        VIPBalancingData currentVipBalancingData = ControllerContainer.Account.GetCurrentVipBalancingData();
        if (m_refreshPopupTypeTopDisplay == RefreshPopupType.Stamina || m_refreshPopupTypeTopDisplay == RefreshPopupType.SkillPoints)
        {
            int vipRefillsTotal = m_refreshPopupTypeTopDisplay == RefreshPopupType.Stamina
                ? currentVipBalancingData.StaminaRefill
                : currentVipBalancingData.SkillPointRefresh;

            // The total for the current VIP level minus those used in the last 24 hours, so
            // StaminaRefill 3 with 1 used gives 2. Both offers of a type get the same number.
            int vipRefillsLeft = vipRefillsTotal - ControllerContainer.Account.GetUsedRefreshFromTheLast24Hours(m_refreshPopupTypeTopDisplay);
            refreshesLeft = vipRefillsLeft;
        }
        else if (m_refreshPopupTypeTopDisplay == RefreshPopupType.LimitedStageTries)
        {
            // Veteran difficulty uses the veteran allowance and any other difficulty uses the
            // elite one, with usage counted per difficulty.
            int vipRefillsTotal = m_root.Gamestate.CurrentDifficulty == ChapterDifficulty.Veteran
                ? currentVipBalancingData.RefreshLimitedTriesVeteran
                : currentVipBalancingData.RefreshLimitedTriesElite;

            int vipRefillsLeft = vipRefillsTotal - ControllerContainer.Account.GetUsedRefreshFromTheLast24Hours(m_root.Gamestate.CurrentDifficulty);
            refreshesLeft = vipRefillsLeft;
        }
        else if (m_refreshPopupTypeTopDisplay == RefreshPopupType.LimitedPvpTries || m_refreshPopupTypeTopDisplay == RefreshPopupType.LimitedDungeonTries)
        {
            // PvP and dungeon tries allow one refresh per calendar day per offer: 1 when that
            // offer was last bought on another day, otherwise 0.
            DateTime dateTime = DIContainer.TimingService.GetDateTimeFromTimestamp(m_root.Character.GetLastTimeItemBought(refreshOfferData.ShopOfferBalancingData.NameId));

            DateTime curTime = DIContainer.TimingService.GetPresentTime();
            if (!DIContainer.TimingService.IsSameDay(dateTime, curTime))
            {
                refreshesLeft = 1; //refresh not yet used
            }
        }

        return refreshesLeft;
    }

    /// <summary>
    /// Continuation handed to the skills menu; the name check skips an unset offer.
    /// </summary>
    private void PurchaseRefreshAfterCallback()
    {
        if (!string.IsNullOrEmpty(m_refreshOfferDataToPurchaseAfterCallback.ShopOfferNameId))
        {
            StartCoroutine(BuyRefresh(m_refreshOfferDataToPurchaseAfterCallback));
        }
    }

    /// <summary>
    /// purchaseAdOffer selects the ad or the paid entry. When none matches, Find returns a default
    /// struct with null balancing data and nothing is bought.
    /// </summary>
    public void PurchaseRefreshOffer(bool purchaseAdOffer)
    {
        RefreshOfferData refreshOfferToUse = new RefreshOfferData();
        List<RefreshOfferData> refreshOfferDatas = new List<RefreshOfferData>();
        if (m_refreshOffers.TryGetValue(m_refreshPopupTypeTopDisplay, out refreshOfferDatas))
        {
            refreshOfferToUse = refreshOfferDatas.Find(shopOfferData => shopOfferData.IsAdOffer == purchaseAdOffer);
        }

        if(refreshOfferToUse.ShopOfferBalancingData != null && !string.IsNullOrEmpty(refreshOfferToUse.ShopOfferNameId))
        {
            if (m_onRefreshCallback != null)
            {
                m_refreshOfferDataToPurchaseAfterCallback = refreshOfferToUse;
                m_onRefreshCallback(PurchaseRefreshAfterCallback);
            }
            else
            {
                StartCoroutine(BuyRefresh(refreshOfferToUse));
            }
        }
    }
    
    /// <summary>
    /// Ad offers are priced as Invalid with amount 0, so they skip the currency check. When the
    /// player is short of currency, the missing-currency popup opens with ForceClosePopup as a
    /// callback and the coroutine stops.
    /// </summary>
    private IEnumerator BuyRefresh(RefreshOfferData refreshOfferData)
    {
        string localizedOfferName = DIContainer.LocaService.Tr("refresh_offer_" + m_refreshPopupTypeTopDisplay.ToString().ToLower() + "_name");

        float currentCurrencyAmount = 0f;

        //AD offer is always zero
        if (refreshOfferData.Price.Key != InventorySubType.Invalid && !ControllerContainer.ShopData.HasPlayerEnoughCurrency(refreshOfferData.Price, out currentCurrencyAmount))
        {
            DIContainer.PopupService.DisplayMissingCurrencyPopup(refreshOfferData.Price, currentCurrencyAmount, localizedOfferName, m_menuStateThatCalled.ToString(), false, null,
                delegate
                {
                    ForceClosePopup();
                }, null);
            yield break;
        }
        // Waits for UI transitions to finish before showing an ad or the loading spinner.
        while (m_uiRoot.IsInTransition())
        {
            yield return new WaitForEndOfFrame();
        }

        if (refreshOfferData.IsAdOffer)
        {
            m_cachedOffer = refreshOfferData;
            DIContainer.GetAdRewardsService().ShowAd(OnAdStarted, OnAdFinished);
        }
        else
        {
            StartServerRequestToPurchaseRefresh(refreshOfferData);
        }
    }

    private void OnAdStarted()
    {
        m_root.AudioManager.StopMusic();
    }

    private void OnAdFinished(bool finishedAd)
    {
        m_root.AudioManager.ResumeMusic();
        // An unfinished ad only logs a warning; the popup stays open and nothing is bought.
        if (!finishedAd)
        {
            DebugLog.Warn("Resource was not refreshed, because the Ad wasn't finished correctly.");
        }
        else
        {
            StartServerRequestToPurchaseRefresh(m_cachedOffer);
        }
    }

    private void StartServerRequestToPurchaseRefresh(RefreshOfferData refreshOfferData)
    {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        Dictionary<SAC.Shared.Enums.FunctionTriggerType, string[]> shopOfferParameters = new Dictionary<FunctionTriggerType, string[]>();
        // Only limited stage and dungeon tries send function trigger parameters, and other types
        // send an empty dictionary. Dictionary.Add throws if two triggers return the same key.
        if (m_refreshPopupTypeTopDisplay == RefreshPopupType.LimitedStageTries || m_refreshPopupTypeTopDisplay == RefreshPopupType.LimitedDungeonTries)
        {
            for (int i = 0; i < refreshOfferData.ShopOfferBalancingData.FunctionTriggers.Count; i++)
            {
                FunctionTriggerType functionTriggerType = refreshOfferData.ShopOfferBalancingData.FunctionTriggers[i];
                KeyValuePair<FunctionTriggerType, string[]> keyValuePair = ControllerContainer.ShopData.GetFunctionTriggerParameter(functionTriggerType);
                shopOfferParameters.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        DIContainer.SACWebClient.BuyShopOffer(delegate (BuyShopOfferResponseDTO response)
        {
            m_root.HideLoadingSpinner();

            // A null response counts as a failure: it shows the server error and leaves the popup
            // open.
            if (response != null && response.Result == SAC.Shared.Enums.RESTResultEnum.Success)
            {
                // The inventory is updated only when the response carries a non-empty list.
                List<InventoryData> inventoryList = response.InventoryBlob != null ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
                if(inventoryList != null && inventoryList.Count > 0)
                {
                    m_root.Inventory.ReceiveInitialUpdate(inventoryList, true);
                }

                if (response.VipData != null)
                {
                    ControllerContainer.Account.m_PlayerVipData = response.VipData;
                }

                // Stamina and skill points re-read their values from the freshly updated
                // character.
                m_root.Character.UpdateCharacterData(response.Character);
                m_root.Stamina.FetchUpdateFromCharacter();
                m_root.SkillPoints.FetchUpdateFromCharacter();

                if (m_menuStateThatCalled == "Menu_Skills")
                {
                    if (m_skillsUiScene == null)
                    {
                        m_skillsUiScene = m_root.Registry.GetMonoBehaviour<SkillsUIScene>();
                    }

                    m_skillsUiScene.UpdateCurrentStateAndAllToggles();
                }

                if (m_refreshPopupTypeTopDisplay == RefreshPopupType.LimitedStageTries)
                {
                    // Stores the purchase time in local storage under the offer id followed by the
                    // difficulty name.
                    DIContainer.StorageService.SetString(refreshOfferData.ShopOfferBalancingData.NameId + m_root.Gamestate.CurrentDifficulty, DIContainer.TimingService.GetCurrentTimestamp().ToString());
                }

                // The popup is removed from the UI stack and the popup service is told it was
                // accepted.
                ControllerContainer.UiStack.RemoveNextObjectFromStack();
                DIContainer.PopupService.OnAccept(PopupType.Refresh);
            }
            else
            {
                DIContainer.PopupService.DisplayNotificationPopup("txt_server_error", null, null, false, null);
            }
        }, m_root.Character.GetFullCharacterData().CharacterId, refreshOfferData.ShopOfferBalancingData.NameId, shopOfferParameters);
    }

    /// <summary>
    /// Closes the popup through the popup service as well as the UI stack; this runs from the
    /// missing-currency popup.
    /// </summary>
    private void ForceClosePopup()
    {
        DIContainer.PopupService.ForceClosePopup(PopupType.Refresh);
        ControllerContainer.UiStack.RemoveNextObjectFromStack();
    }

    /// <summary>
    /// Plain close by stepping back on the UI stack.
    /// </summary>
    public void CloseRefreshUi()
    {
        ControllerContainer.UiStack.Back();
    }

    /// <summary>
    /// Holds a shop offer id, its balancing data (null until resolved) and whether it is the ad
    /// offer.
    /// </summary>
    public struct RefreshOfferData
    {
        public string ShopOfferNameId;
        public ShopOfferBalancingData ShopOfferBalancingData;
        public bool IsAdOffer;

        public RefreshOfferData(string shopOfferNameId, ShopOfferBalancingData shopOfferBalancingData, bool isAdOffer)
        {
            ShopOfferNameId = shopOfferNameId;
            ShopOfferBalancingData = shopOfferBalancingData;
            IsAdOffer = isAdOffer;
        }

        /// <summary>
        /// Paid offers with balancing data ask the shop data for the current price on every read.
        /// Ad offers and unresolved offers give Invalid with 0, which BuyRefresh treats as free.
        /// </summary>
        public KeyValuePair<InventorySubType, float> Price
        {
            get
            {
                if (!IsAdOffer && ShopOfferBalancingData != null)
                {
                    return ControllerContainer.ShopData.UpdateLocalDataAndGetPurchaseAmountDependendPrice(ShopOfferBalancingData);
                }
                else
                {
                    return new KeyValuePair<InventorySubType, float> (InventorySubType.Invalid, 0f);
                }
            }
        }
    }
}
