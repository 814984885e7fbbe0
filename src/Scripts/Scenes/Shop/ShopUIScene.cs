/*
 * Runs the shop screen: it loads shop loot, restock counts and timers from the server, maps
 * serialized slot setups to category elements, and switches between the category grid and the
 * currency or vendor offer panels through their animators. Initialize starts a server load whose
 * callback, on the first run, builds the slot map, then groups offer balancing by category, then
 * initializes the categories; later runs only refresh the existing categories. Every server
 * response overwrites the shared loot and restock maps, which the getters read. Back navigation is
 * pushed onto the UI stack as callbacks into this class, and a one-second coroutine ticks discount
 * listeners while any are registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SAC.Shared.Services;
using SAC.Shared.DTO.Shop;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Chimera.UI;
using Chimera.Library.Components.Interfaces;

public class ShopUIScene : BaseUIScene
{
    #region Members

    [SerializeField]
    [Header("Shop Animator")]
    private Animator m_categoriesAnimator;

    [SerializeField]
    private Animator m_currencyOfferAnimator, m_vendorOfferAnimator;


    [SerializeField]
    [Header("Category Data")]
    private List<ShopCategorySetupElement> m_shopCategoryElementSetups;

    [SerializeField]
    private ShopTopBarUIElement m_currencyCategoryTopBar, m_vendorCategoryTopBar;

    [SerializeField]
    private ScrollRect m_currencyCategoryScrollRect, m_vendorCategoryScrollRect;

    private List<ShopCategoryBalancingData> m_shopCategoryBalancing;

    public ShopTopBarUIElement VendorCategoryTopBar => m_vendorCategoryTopBar;

    private ShopCategoryUIElement m_currentShopCategoryUi;

    private string m_lastSceneName;
    private bool m_categoriesVisible;
    private bool m_offersVisible;

    /// <summary>
    /// Keyed by the setup's slotIndex, which is looked up with a category's DisplaySlot.
    /// </summary>
    private readonly Dictionary<int, ShopCategoryUIElement> m_shopCategories = new Dictionary<int, ShopCategoryUIElement>();
    /// <summary>
    /// Read from the root on every access rather than cached.
    /// </summary>
    private CharacterController m_characterController => m_root.Character;
    /// <summary>
    /// Maps a shop offer NameId to its loot string; it is only replaced by a server response that
    /// contains entries.
    /// </summary>
    private Dictionary<string, string> m_loadedShopOffer;

    private Action<bool> m_onShopInitializedCallback;

    private readonly Dictionary<string, List<ShopOfferBalancingData>> m_shopOfferBalancingData = new Dictionary<string, List<ShopOfferBalancingData>>();
    /// <summary>
    /// Restock counts per category NameId from the last server response that contained any.
    /// </summary>
    private Dictionary<string, int> m_numberOfRestocks = new Dictionary<string, int>();

    public Action OnDiscountTimerChanged;

    private ResourcesUIElement m_resourceUIElement => m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();
    private Coroutine m_updateShopOfferCoroutine;

    /// <summary>
    /// Decides whether the loot callback builds the categories from scratch or only refreshes them.
    /// </summary>
    private bool m_isFirstInitialization = true;

    /// <summary>
    /// A value of 0 means no category is waiting to be reopened.
    /// </summary>
    private int m_lastDisplayedCategory;
    #endregion

    #region Lifetime
    protected override void Awake()
    {
        base.Awake();
        if(m_root != null)
        {
            // Registers this scene so other code can fetch it by type from the registry.
            m_root.Registry.AddMonoBehaviour(this);
        }

    }

    public void Initialize(string lastSceneName, Action<bool> onShopInitializedCallback, bool isContextualOpening = false)
    {
        m_onShopInitializedCallback = onShopInitializedCallback;
        // A contextual opening starts with the category grid treated as not visible.
        m_categoriesVisible = !isContextualOpening;

        // The shop's own scene name is never stored, so CloseShopUi does not switch back into the
        // shop.
        if (lastSceneName != "Menu_Shop")
        {
            m_lastSceneName = lastSceneName;
        }

        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("InitializingShop");
        LoadShopOfferLoot(OnInitialShopOfferLootLoaded);
    }

    private void OnInitialShopOfferLootLoaded(bool successful)
    {
        // The spinner reason is removed whether or not the load succeeded; the outcome is only
        // passed on to the callback.
        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("InitializingShop");

        m_root.UpdateCategoryRestockTimer();
        

        if (m_isFirstInitialization)
        {
            m_shopCategoryBalancing = DIContainer.BalancingProvider.GetBalancingDataProvider<ShopCategoryBalancingData>().GetBalancingDataList();
            //first the slots need to be set up 
            MapCategorySetupToDictionary();
            // then the balancingdata is added to the ShopOfferBalancingData dictionary
            LoadShopOfferBalancing();
            //at least now the slots can be initialized with their balancingdata
            InitializeShopCategories();

            m_isFirstInitialization = false;
        }
        else
        {
            UpdateShopCategories();
        }

        if (m_onShopInitializedCallback != null)
        {
            m_onShopInitializedCallback(successful);
        }
    }

    private void MapCategorySetupToDictionary()
    {
        // Dictionary.Add throws if two setups share a slotIndex.
        m_shopCategories.Clear();
        foreach (var shopCategorySetupElement in m_shopCategoryElementSetups)
        {
            m_shopCategories.Add(shopCategorySetupElement.slotIndex, shopCategorySetupElement.shopCategoryUIElement);
        }
    }

    private void InitializeShopCategories()
    {
        // Nothing is initialized when there are fewer category balancing entries than configured
        // slots.
        if (m_shopCategoryBalancing == null || m_shopCategoryBalancing.Count < m_shopCategories.Count) return;
        foreach (var shopCategoryBalancingData in m_shopCategoryBalancing)
        {
            ShopCategoryUIElement shopCategoryUiElement; 
            if (m_shopCategories.TryGetValue(shopCategoryBalancingData.DisplaySlot, out shopCategoryUiElement))
            {
                shopCategoryUiElement.Initialize(shopCategoryBalancingData, this);
            }
            else
            {
                DebugLog.Error("Couldn't load shop category with index: " + shopCategoryBalancingData.DisplaySlot);
                // Stops at the first category that has no slot, leaving any later categories
                // uninitialized.
                return;
            }
        }
    }

    private void LoadShopOfferBalancing()
    {
        SacBalancingDataService balancingService = DIContainer.BalancingProvider;
        IBalancingDataProvider<ShopOfferBalancingData> shopOfferBalancingData = balancingService.GetBalancingDataProvider<ShopOfferBalancingData>();
        List<ShopOfferBalancingData> shopOffersBalancing = shopOfferBalancingData.GetBalancingDataList();

        // With no offers at all, no category gets an entry, so later GetShopOffers calls log
        // errors.
        if (shopOffersBalancing == null || shopOffersBalancing.Count < 1)
        {
            return;
        }    

        foreach (var shopCategoryBalancing in m_shopCategoryBalancing)
        {
            // Each category gets the subset of offers whose CategoryId matches its NameId,
            // possibly an empty list.
            List<ShopOfferBalancingData> shopOffersForShopCategory = shopOffersBalancing.FindAll(shopOffers => shopOffers.CategoryId == shopCategoryBalancing.NameId);

            if (!m_shopOfferBalancingData.ContainsKey(shopCategoryBalancing.NameId))
            {
                if (shopOffersForShopCategory == null || shopOffersForShopCategory.Count < 1)
                {
                    m_shopOfferBalancingData.Add(shopCategoryBalancing.NameId, new List<ShopOfferBalancingData>());
                }
                else
                {
                    m_shopOfferBalancingData.Add(shopCategoryBalancing.NameId, shopOffersForShopCategory);
                }
            }
            else
            {
                // The first list stored for a NameId is kept.
                DebugLog.Error("Tried to add duplicate shop offer balancing.");
            }
        }
    }

    public bool IsCategoryWaitingForProductInfo(string category)
    {
        ShopCategoryBalancingData shopCategory;

        // Returns false both for unknown categories and for categories with no slot.
        if (!DIContainer.BalancingProvider.TryGetBalancingData<ShopCategoryBalancingData>(category, out shopCategory))
        {
            return false;
        }

        ShopCategoryUIElement shopCategoryElement;
        if (!m_shopCategories.TryGetValue(shopCategory.DisplaySlot, out shopCategoryElement))
        {
            return false;
        }

        return shopCategoryElement.IsWaitingForProductInfos;
    }

    private void UpdateShopCategories()
    {
        foreach (var shopCategory in m_shopCategories)
        {
            if(shopCategory.Value != null)
            {
                shopCategory.Value.UpdateCategoryElement();
            }
        }
    }

    public void UpdateTopBar(ShopCategoryBalancingData shopCategoryBalancingData)
    {
        // Category types other than CURRENCY and NORMAL leave both top bars unchanged.
        if(shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.CURRENCY)
        {
            m_currencyCategoryTopBar.Initialize(shopCategoryBalancingData, this);
        }
        else if(shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.NORMAL)
        {
            m_vendorCategoryTopBar.Initialize(shopCategoryBalancingData, this);
        }
    }

    private IEnumerator CountdownDiscountTime()
    {

        // Ticks all listeners every second and ends as soon as the delegate is cleared or emptied,
        // checked before each tick.
        while(OnDiscountTimerChanged != null)
        {
            OnDiscountTimerChanged();
            yield return new WaitForSeconds(1f);
        }

        // Clearing the handle lets AddDiscountTimerListener start a new ticker later.
        m_updateShopOfferCoroutine = null;
    }

    public void AddDiscountTimerListener(Action listenerToAdd)
    {
        // Removing first keeps a listener from being subscribed twice.
        RemoveDiscountTimerListener(listenerToAdd);
        bool wasDelegateNull = OnDiscountTimerChanged == null;
        OnDiscountTimerChanged += listenerToAdd;

        // A ticker is only started when the first listener arrives; an old coroutine may still be
        // waiting after the delegate was cleared, so it is stopped to avoid two tickers running at
        // once.
        if(wasDelegateNull)
        {
            if(m_updateShopOfferCoroutine != null)
            {
                StopCoroutine(m_updateShopOfferCoroutine);
            }

            m_updateShopOfferCoroutine = StartCoroutine(CountdownDiscountTime());
        }
    }

    public void RemoveDiscountTimerListener(Action listenerToRemove)
    {
        OnDiscountTimerChanged -= listenerToRemove;
    }

    public void HandleBackButtonBehaviour()
    {
        // Dropping all listeners ends the discount ticker at its next check.
        OnDiscountTimerChanged = null;
        // Only the vendor bar is unhooked, since the currency bar never attaches timer callbacks.
        m_vendorCategoryTopBar.RemoveTimerListeners();
    }

    
    public void GoBackToLastCategory(object lastCategoryObject)
    {
        HandleBackButtonBehaviour();

        // The UI stack hands back the object that was pushed, here the category shown when
        // GoToShopCategory left the offer view.
        ShopCategoryUIElement shopCategory = (ShopCategoryUIElement)lastCategoryObject;
        if (shopCategory != null && shopCategory.ShopCategoryBalancingData != null)
        {
            ShowShopOffers(shopCategory.ShopCategoryBalancingData.DisplaySlot);

        }
    }

    public void GoBackToCategories()
    {
        HandleBackButtonBehaviour();

        if (m_categoriesAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
        {
            m_categoriesAnimator.SetTrigger("Show");
        }

        // The currency panel is checked first, so the vendor panel is only hidden when the
        // currency panel is not visible.
        if (m_currencyOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            m_currencyOfferAnimator.SetTrigger("Hide");
        }
        else if (m_vendorOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            m_vendorOfferAnimator.SetTrigger("Hide");
        }

        // Restores the default shop resource bar, replacing a token bar set by UpdateResourceBar.
        m_resourceUIElement.UpdateResourceBarDisplay(m_resourceUIElement.GetResourceUiState("Menu_Shop"));

        UpdateShopCategories();
        
        
        m_offersVisible = false;

        
    }



    public void CloseShopUi()
    {
        HandleBackButtonBehaviour();

        // Returns to the scene recorded by Initialize.
        m_uiRoot.SwitchUiState(m_lastSceneName);
        m_offersVisible = false;
        m_categoriesVisible = false;
    }


    public List<ShopOfferBalancingData> GetShopOffers(string shopCategoryNameId)
    {
        List<ShopOfferBalancingData> shopOffers = new List<ShopOfferBalancingData>();

        // TryGetValue overwrites the new list with its default, so an unknown NameId returns null.
        if (!m_shopOfferBalancingData.TryGetValue(shopCategoryNameId, out shopOffers))
        {
            DebugLog.Error("Couldn't find shop offers for shop category with NameId: " + shopCategoryNameId);
        }

        return shopOffers;
    }

    public int GetNumberOfRestocks(string shopCategoryNameId)
    {
        int restocks = 0;
        // Unknown categories and an empty map both yield 0 restocks.
        if (m_numberOfRestocks != null && m_numberOfRestocks.Count > 0)
        {
            m_numberOfRestocks.TryGetValue(shopCategoryNameId, out restocks);
        }
        return restocks;
    }

    public void UpdateOfferInShopCategory(ShopCategoryBalancingData shopCategoryBalancingData, bool reinstantiateAllOffer = false)
    {
        // Clears discount listeners before the offers are rebuilt or updated, which ends the
        // ticker until offers subscribe again.
        OnDiscountTimerChanged = null;
        UpdateTopBar(shopCategoryBalancingData);
        ShopCategoryUIElement shopCategoryUIElement = null;
        if (m_shopCategories.TryGetValue(shopCategoryBalancingData.DisplaySlot, out shopCategoryUIElement))
        {
            if (reinstantiateAllOffer)
            {
                shopCategoryUIElement.InstantiateShopOffers();
            }
            else
            {
                shopCategoryUIElement.UpdateOffersInThisCategory();
            }
        }
    }

    public void ShowShopCategoryContent(int categorySlotId)
    {
        ShowShopOffers(categorySlotId);
        // Registers the back step that returns from the offers to the category grid.
        ControllerContainer.UiStack.AddUiStateToStack("Shop_Categories", GoBackToCategories);
    }

    private void GoToLastOpenedCategory()
    {
        // Runs on the next AddStarted event after SaveLastDisplayedCategory, reopens that slot
        // once and unsubscribes itself.
        if(m_lastDisplayedCategory > 0)
        {
            m_uiChild.AddStarted.RemoveListener(GoToLastOpenedCategory);
            ShowShopOffers(m_lastDisplayedCategory);
            m_lastDisplayedCategory = 0;
        }
    }

    public void SaveLastDisplayedCategory()
    {
        m_uiChild.AddStarted.AddListener(GoToLastOpenedCategory);
        // Needs a category to have been shown, because it reads the current category's slot.
        m_lastDisplayedCategory = m_currentShopCategoryUi.ShopCategoryBalancingData.DisplaySlot;
    }

    private void ShowShopOffers(int categorySlotId)
    {
        OnDiscountTimerChanged = null;
        ShopCategoryUIElement shopCategoryUiElement;
        
        if (!m_shopCategories.TryGetValue(categorySlotId, out shopCategoryUiElement))
        {
            DebugLog.Error("Couldn't find ShopCategory with slot id: " + categorySlotId);
            return;
        }

        // Stored before any server call, because OnShopLootForCategoryLoaded shows this element
        // once the load returns.
        m_currentShopCategoryUi = shopCategoryUiElement;

        // A vendor category whose restock is no longer valid first reloads loot from the server;
        // other categories are shown directly.
        if (shopCategoryUiElement.ShopCategoryBalancingData.ShopCategoryType == ShopCategoryType.NORMAL 
            && !ControllerContainer.ShopData.IsCategoryRestockValid(shopCategoryUiElement.ShopCategoryBalancingData))
        {
            LoadShopOfferLoot(OnShopLootForCategoryLoaded);
        }
        else
        {
            ShowShopCategory(shopCategoryUiElement);
        }
    }

    private void UpdateResourceBar(ShopCategoryUIElement shopCategoryUiElement)
    {
        if (shopCategoryUiElement != null && shopCategoryUiElement.ShopCategoryBalancingData != null)
        {
            // The arena and adventure shops show their token bar; every other category uses the
            // default shop bar.
            if (shopCategoryUiElement.ShopCategoryBalancingData.NameId == "ArenaShop")
            {
                m_resourceUIElement.UpdateResourceBarDisplay(new ResourcesUIElement.ResourceUIState(ResourcesUIElement.ResourceState.HonorToken));
            }
            else if (shopCategoryUiElement.ShopCategoryBalancingData.NameId == "AdventureShop")
            {
                m_resourceUIElement.UpdateResourceBarDisplay(new ResourcesUIElement.ResourceUIState(ResourcesUIElement.ResourceState.AdventureToken));
            }
            else
            {
                m_resourceUIElement.UpdateResourceBarDisplay(m_resourceUIElement.GetResourceUiState("Menu_Shop"));
            }
        }
    }

    private void OnShopLootForCategoryLoaded(bool successful)
    {
        if (successful && m_currentShopCategoryUi != null)
        {
            // The restock timer is refreshed from the new data before the category is displayed.
            m_root.UpdateCategoryRestockTimer();
            ShowShopCategory(m_currentShopCategoryUi);
        }
        else
        {
            DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
        }
    }

    private void ShowShopCategory(ShopCategoryUIElement shopCategoryUi)
    {
        // Offers are rebuilt every time a category is shown.
        shopCategoryUi.InstantiateShopOffers();

        ShopCategoryType shopCategory = shopCategoryUi.GetShopCategoryBalancing().ShopCategoryType;

        if (shopCategory == ShopCategoryType.CURRENCY)
        {
            // Panels are only switched when the target panel is not already visible, so the other
            // panel is hidden only in that case.
            if (!m_currencyOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
            {
                m_currencyOfferAnimator.SetTrigger("Show");
                if (m_vendorOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
                {
                    m_vendorOfferAnimator.SetTrigger("Hide");
                }
            }
        }
        else if (shopCategory == ShopCategoryType.NORMAL)
        {
            if (!m_vendorOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
            {
                m_vendorOfferAnimator.SetTrigger("Show");
                if (m_currencyOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
                {
                    m_currencyOfferAnimator.SetTrigger("Hide");
                }
            }
        }
        

        if (m_categoriesAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            m_categoriesAnimator.SetTrigger("Hide");
        }

        UpdateResourceBar(shopCategoryUi);

        // Waits one frame after the offers are instantiated, then moves both offer scroll views
        // back to their left edge (0).
        StartCoroutine(ResetScrollRectPositioning());
        
        m_offersVisible = true;
        m_categoriesVisible = false;
    }

    private IEnumerator ResetScrollRectPositioning()
    {
        // Yielding null resumes on the next frame.
        yield return null;

        m_currencyCategoryScrollRect.horizontalNormalizedPosition = 0;
        m_vendorCategoryScrollRect.horizontalNormalizedPosition = 0;
    }

    public void GoToShopCategory(string shopCategoryName)
    {
        var shopCategoryBalancingParameters = m_shopCategoryBalancing.Find(shopCategory => shopCategory.NameId == shopCategoryName);
        if (shopCategoryBalancingParameters == null)
        {
            DebugLog.Error(GetType(), string.Format("ShopCategory with NameId: '{0}' could't be found!", shopCategoryName));
            return;
        }

        //if were still in the offer view, go back to the category
        if ((m_offersVisible && m_currencyOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible")) || m_vendorOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            // Pushes the current category, which GoBackToLastCategory casts back and reopens.
            ControllerContainer.UiStack.AddUiStateToStack(m_currentShopCategoryUi, GoBackToLastCategory);
        }
        //if we're in the category view, go back to shop
        else if (m_categoriesVisible && m_categoriesAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            ControllerContainer.UiStack.AddUiStateToStack("Shop_Categories", GoBackToCategories);
        }
        else
        {
            // Neither view is showing, so going back closes the shop.
            ControllerContainer.UiStack.AddUiStateToStack("Menu_Shop", CloseShopUi);
        }

        ShowShopOffers(shopCategoryBalancingParameters.DisplaySlot);

        // Runs after ShowShopOffers, which may have just triggered the vendor panel to show.
        if(m_vendorOfferAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
        {
            m_vendorOfferAnimator.SetTrigger("Hide");
        }

    }

    public string GetLoadedShopOfferLootBalancing(string shopOfferNameId)
    {
        string loot = string.Empty;
        // A missing or empty loot map returns an empty string, while an unknown NameId below
        // returns null from TryGetValue.
        if (m_loadedShopOffer == null || m_loadedShopOffer.Count < 1)
        {
            DebugLog.Error(GetType(), "Loaded Shopoffers are null or empty!");

            return string.Empty;
        }
        
        if (!m_loadedShopOffer.TryGetValue(shopOfferNameId, out loot))
        {
            DebugLog.Error(GetType(), $"Couldn't load ShopOffer with NameId: {shopOfferNameId}");
        }

        return loot;
    }

    public void LoadShopOfferLoot(Action<bool> onShopOfferLootLoadedCallback, string restockShopCategory = null)
    {
        // Each load holds its own spinner reason until the response arrives.
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("OpenShop");
        DIContainer.SACWebClient.GetShopOfferLoot(response =>
        {
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("OpenShop");
            if (response != null)
            {
                // Each part of the response is applied only when present and non-empty, so earlier
                // values stay in place otherwise.
                if (response.InventoryBlob != null && response.InventoryBlob.Length > 0)
                {
                    List<InventoryData> inventoryUpdates = DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob);
                    m_root.Inventory.ReceiveInitialUpdate(inventoryUpdates, true);
                }

                if (response.NumberOfRestocks != null && response.NumberOfRestocks.Count > 0)
                {
                    m_numberOfRestocks = response.NumberOfRestocks;
                }

                if (response.ShopOfferLoot != null && response.ShopOfferLoot.Count > 0)
                {
                    m_loadedShopOffer = response.ShopOfferLoot;
                }

                if (response.Timers != null && response.Timers.Count > 0)
                {
                    m_characterController.UpdateTimers(response.Timers);
                }
            }

            if (onShopOfferLootLoadedCallback != null)
            {
                // Success requires both a response and an OK result, even if some data was already
                // applied above.
                onShopOfferLootLoadedCallback(response != null && response.Result == SAC.Shared.Enums.RESTResultEnum.OK);
            }
        }, m_characterController.GetFullCharacterData().CharacterId, restockShopCategory);
    }

    #endregion

    #region SharedUiLogic

    /// <summary>
    /// Serializable so the slot index and category element pairs can be set in the inspector;
    /// slotIndex must match a category's DisplaySlot.
    /// </summary>
    [Serializable]
    private class ShopCategorySetupElement
    {
        public int slotIndex;

        public ShopCategoryUIElement shopCategoryUIElement;
    }

    #endregion
}
