/*
 * Drives one shop category tile. Initialize stores the category balancing data, sets name and
 * image, applies the lock state, builds a slot-to-offer map, collects product ids of real-money
 * offers, and then sets the sale and event tags. While product ids are pending, Update polls the
 * in-app purchase controller every frame, and the loading animator is shown and the button made
 * non-interactable until one fetch succeeds. InstantiateShopOffers replaces earlier offer objects
 * with one per visible slot and records on-sale offers as witnessed, which CheckIfOffersHaveSale
 * uses to decide the notification marker. The sale check must run before the event check, because
 * an active sale hides the event tag.
 */
using System;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopCategoryUIElement : MonoBehaviour
{
    //INSPECTOR REFERENCES START
    [SerializeField]
    TextMeshProUGUI m_categoryName;

    [SerializeField]
    TextMeshProUGUI m_categoryDescription;

    [SerializeField]
    Image m_categoryImage;

    [SerializeField]
    GameObject m_saleTag;

    [SerializeField]
    GameObject m_eventTag;

    [SerializeField]    
    GameObject m_notificationMarker;

    [SerializeField]
    TextMeshProUGUI m_requiredLevelText;

    [SerializeField]
    Animator m_loadingAnimator;

    [SerializeField]
    GameObject m_currencyOfferPrefab;

    [SerializeField]
    GameObject m_vendorOfferPrefab;

    [SerializeField]
    GameObject m_currencyOfferParent;

    [SerializeField]
    GameObject m_vendorOfferParent;

    [Header("Locked State")]
    [SerializeField]
    GameObject m_lockedMarker;

    [SerializeField]
    AnimatedButton m_categoryButton;

    [SerializeField]
    CanvasGroup m_categoryCanvasGroup;
    //INSPECTOR REFERENCES END

    Root m_root { get { return Root.Instance;} }

    /// <summary>
    /// Source of this category's offers and of the top bar; it is set only when Initialize receives
    /// a non-null scene.
    /// </summary>
    ShopUIScene m_shopUIScene;

    SAC.Shared.BalancingData.ShopCategoryBalancingData m_shopCategoryBalancingData;

    /// <summary>
    /// Keyed by display slot counted from 1, as built by InitializeRelatedShopOffers.
    /// </summary>
    Dictionary<int, ShopOfferBalancingData> m_shopOfferForThisCategory = new Dictionary<int, ShopOfferBalancingData>();

    /// <summary>
    /// Keyed by product id; values are null placeholders until TryToUpdatePurchasableUnits stores
    /// the fetched units.
    /// </summary>
    Dictionary<string, PurchasableUnit> m_purchasableUnits = new Dictionary<string, PurchasableUnit>();

    List<ShopOfferUIElement> m_shopOfferUiElements = new List<ShopOfferUIElement>();

    /// <summary>
    /// CategoryEternal means "not resolved yet"; the first use replaces it by parsing the category
    /// NameId, and Enum.Parse throws if NameId is not an AttentionDataType name.
    /// </summary>
    AttentionDataType m_attentionDataType = AttentionDataType.CategoryEternal;

    /// <summary>
    /// Read by CheckIfCategoryOrOfferHaveEvent, so it must be set before that runs.
    /// </summary>
    bool m_hasActiveSale = false;

    bool m_hasActiveEvent = false;

    public ShopCategoryBalancingData ShopCategoryBalancingData { get { return m_shopCategoryBalancingData; } }

    /// <summary>
    /// True from FetchRealMoneyOffers until one call to TryToUpdatePurchasableUnits succeeds.
    /// </summary>
    public bool IsWaitingForProductInfos { get; private set; }

    void OnDestroy()
    {
        // Removes the subscription that Initialize adds.
        DIContainer.LocaService.LocaChangeFinished -= InitializeCategoryName;
    }

    void Update()
    {
        // Polls every frame while product infos are pending; otherwise it returns at once.
        UpdateProductInfoLoadingState();
    }

    void OnEnable()
    {
        // Reapplies the button and animator state, since animator triggers set while the object
        // was inactive may not take effect.
        UpdateLoadingState();
    }

    void UpdateProductInfoLoadingState()
    {
        if (!IsWaitingForProductInfos) return;

        // One successful fetch ends the wait, even if some product ids got no unit and keep their
        // null value.
        IsWaitingForProductInfos = !TryToUpdatePurchasableUnits();

        if (!IsWaitingForProductInfos)
        {
            UpdateLoadingState();
        }
    }

    public void Initialize(ShopCategoryBalancingData shopCategoryBalancing, ShopUIScene shopUiScene)
    {
        // With null balancing data nothing is set; with a null scene the data is kept but every
        // later step, including the locale subscription, is skipped.
        if (shopCategoryBalancing == null)
            return;

        m_shopCategoryBalancingData = shopCategoryBalancing;

        if (shopUiScene == null)
            return;

        m_shopUIScene = shopUiScene;

        // The name and description are translated again each time the locale change finishes.
        DIContainer.LocaService.LocaChangeFinished += InitializeCategoryName;

        InitializeCategoryName();
        InitializeCategoryImage();
        CheckRequirement();
        InitializeRelatedShopOffers();

        // Reads the slot map, so it must follow InitializeRelatedShopOffers.
        FetchRealMoneyOffers();

        CheckIfOffersHaveSale(); // this should be first of all sale etc. things
        CheckIfCategoryOrOfferHaveEvent(); // this always should be done after looking for sales

    }

    void UpdateLoadingState()
    {
        if (m_loadingAnimator == null || m_categoryButton == null)
        {
            return;
        }

        // Locks the tile while product data is pending, so offers cannot be opened without their
        // store prices.
        m_categoryButton.interactable = !IsWaitingForProductInfos;
        m_loadingAnimator.SetTrigger(IsWaitingForProductInfos ? "Show" : "Hide");
    }

    private void InitializeCategoryName()
    {
        m_categoryName.text = DIContainer.LocaService.Tr(m_shopCategoryBalancingData.LocaId);
        m_categoryDescription.text = DIContainer.LocaService.Tr(m_shopCategoryBalancingData.DescriptionLocaId);
    }

    void InitializeCategoryImage()
    {
        Sprite catImageSprite = null;
        // When no sprite is found the image keeps whatever the prefab already shows.
        if (DIContainer.AssetService.TryGetInterfaceSprite(m_shopCategoryBalancingData.AssetId, out catImageSprite))
        {
            m_categoryImage.sprite = catImageSprite;
            m_categoryImage.SetNativeSize();
        }
    }

    /// <summary>
    /// Re-runs the same checks, in the same sale-before-event order, as Initialize.
    /// </summary>
    public void UpdateCategoryElement()
    {
        CheckRequirement();
        CheckIfOffersHaveSale();
        CheckIfCategoryOrOfferHaveEvent();
        UpdateProductInfoLoadingState();
    }

    public ShopCategoryBalancingData GetShopCategoryBalancing()
    {
        return m_shopCategoryBalancingData;
    }

    public void InstantiateShopOffers()
    {
        // Destroys earlier offer objects first, so opening the category again does not add
        // duplicates.
        CleanUpPreviousOffers();

        m_shopUIScene.UpdateTopBar(m_shopCategoryBalancingData);

        List<string> alreadyOpenedOffers = new List<string>();

        // Visits slot keys 1 through Count in order; a key in that range without an offer is
        // logged and skipped.
        for (int i = 1; i < m_shopOfferForThisCategory.Count+1; i++)
        {
            ShopOfferBalancingData shopOfferBalancingData;
            if (!m_shopOfferForThisCategory.TryGetValue(i, out shopOfferBalancingData))
            {
                DebugLog.Error("Couldn't find ShopOffer for Slot: " + i);
                continue;
            }

            // Offers whose display requirements are not met get no object and are not recorded as
            // witnessed.
            if (!DIContainer.RequirementService.IsRequirementFulfilled(shopOfferBalancingData.DisplayRequirements, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted()))
            {
                continue;
            }

            GameObject shopOfferInstance = null;
            // Any category type other than Currency or Vendor creates no object for its offers.
            if (m_shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.Currency)
            {
                shopOfferInstance = Instantiate(m_currencyOfferPrefab);
                shopOfferInstance.transform.SetParent(m_currencyOfferParent.transform);
            }
            else if (m_shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.Vendor)
            {
                shopOfferInstance = Instantiate(m_vendorOfferPrefab);
                shopOfferInstance.transform.SetParent(m_vendorOfferParent.transform);
            }

            if (shopOfferInstance != null)
            {
                // SetParent keeps the world scale by default, so the local scale is set back to
                // one under the new parent.
                shopOfferInstance.transform.localScale = Vector3.one;

                ShopOfferUIElement shopOfferUiElement = shopOfferInstance.GetComponent<ShopOfferUIElement>();
                if (shopOfferUiElement != null)
                {
                    m_shopOfferUiElements.Add(shopOfferUiElement);
                    bool realMoney = shopOfferBalancingData.Price.Key == InventorySubType.RealMoney;

                    PurchasableUnit purchasableUnit = null;
                    PurchasableUnit purchasableUnitDiscount = null;
                    PurchasableUnitBalancingData purchasableUnitBalancing = null;
                    // Real-money offers look up their regular and discount units by the product
                    // ids gathered in FetchRealMoneyOffers; either can still be null if not yet
                    // fetched.
                    if (realMoney && DIContainer.BalancingProvider.TryGetBalancingData(shopOfferBalancingData.NameId, out purchasableUnitBalancing))
                    {
                        m_purchasableUnits.TryGetValue(ControllerContainer.InAppPurchaseController.GetCorrectProductId(purchasableUnitBalancing), out purchasableUnit);
                        m_purchasableUnits.TryGetValue(ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(purchasableUnitBalancing), out purchasableUnitDiscount);
                    }

                    shopOfferUiElement.Initialize(shopOfferBalancingData, realMoney, m_shopCategoryBalancingData, purchasableUnit, purchasableUnitDiscount, purchasableUnitBalancing);

                    // On-sale offers are reported as witnessed so that the next sale check no
                    // longer turns on the marker for them.
                    if (shopOfferUiElement.IsSaleActive || (purchasableUnitBalancing != null && !String.IsNullOrEmpty(ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(purchasableUnitBalancing))))
                    {
                        alreadyOpenedOffers.Add(shopOfferUiElement.ShopOfferBalancingData.NameId);
                    }                    
                }
            }
        }

        // Same lazy resolution as in CheckIfOffersHaveSale, for when this runs first.
        if (m_attentionDataType == AttentionDataType.CategoryEternal)
            m_attentionDataType = (AttentionDataType)Enum.Parse(typeof(AttentionDataType), m_shopCategoryBalancingData.NameId);

        ControllerContainer.AttentionData.SetWitnessedIdents(m_attentionDataType, alreadyOpenedOffers);
    }

    /// <summary>
    /// Fills up sale Tag and Notification Marker if shopCategoryCategory is set on sale and player didnt visit it
    /// </summary>
    void CheckIfOffersHaveSale()
    {
        // Initilaze both to false and so turn them off
        m_saleTag.SetActive(false);
        m_notificationMarker.SetActive(false);
        m_hasActiveSale = false;

        if (m_attentionDataType == AttentionDataType.CategoryEternal)
            m_attentionDataType = (AttentionDataType)Enum.Parse(typeof(AttentionDataType), m_shopCategoryBalancingData.NameId);

        // Offer names already seen in this category; an on-sale offer missing from this list
        // lights the marker.
        List<string> witnessedIdents = ControllerContainer.AttentionData.GetWitnessedIdentsForScreenType(m_attentionDataType);
        
        bool isSaleActive = false;
        bool markerActive = false;

        foreach (ShopOfferBalancingData shopOfferBalancingData in m_shopOfferForThisCategory.Values)
        {
            PurchasableUnitBalancingData purchasableUnitBalancing = null;
            bool realMoney = shopOfferBalancingData.Price.Key == InventorySubType.RealMoney;
            // A real-money offer counts as on sale when it has a non-empty discount product id;
            // any other offer counts when the shop helper reports a discount for the current
            // character and inventory.
            var isOfferOnSale = (realMoney && DIContainer.BalancingProvider.TryGetBalancingData(shopOfferBalancingData.NameId, out purchasableUnitBalancing) && !String.IsNullOrEmpty(ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(purchasableUnitBalancing)))
                                || (!realMoney && DIContainer.ShopHelper.IsDiscountAvailable(m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), shopOfferBalancingData));


            if (isOfferOnSale)
            {
                isSaleActive = true;
                if (!witnessedIdents.Contains(shopOfferBalancingData.NameId))
                {
                    markerActive = true;
                    // Stops at the first unseen sale, since the tag and the marker are then both
                    // decided; e.g. a seen sale A and an unseen sale B turn on the tag and the
                    // marker.
                    break;
                }
            }
        }

        if (isSaleActive)
        {
            m_hasActiveSale = true;
            // Any sale shows the tag, even when every sale offer has been seen.
            m_saleTag.SetActive(true);

            // if just sale tag = no marker but if offers are still unvisited we ad marker
            if (markerActive)
            {
                m_notificationMarker.SetActive(true);
            }
        }
    }

    void CheckIfCategoryOrOfferHaveEvent()
    {
        // Initilaze them to false and so turn them off
        m_eventTag.SetActive(false);
        m_hasActiveEvent = false;

        SAC.Shared.BalancingData.EventBalancingData purchaseEvent = null;

        foreach (var shopOffer in m_shopOfferForThisCategory.Values)
        {
            // The account's purchase event data is passed by reference, so the helper can update
            // it while checking.
            var activePurchaseEventResult = DIContainer.EventHelper.TryGetActivePurchaseEventForShopOffer(shopOffer.NameId, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), ref ControllerContainer.Account.m_PurchaseEventData, out purchaseEvent);

            // show event tage when there is an active event and there are no active sales
            if (activePurchaseEventResult == true)
            {
                // The event tag stays hidden during a sale, but m_hasActiveEvent is still set.
                if (!m_hasActiveSale)
                {
                    m_eventTag.SetActive(true);
                }
                m_hasActiveEvent = true;
                break;
            }
        }
    }

    void CheckRequirement()
    {
        // An empty or missing requirement unlocks here, but the IsRequirementFulfilled call below
        // still runs and sets the final state.
        if (m_shopCategoryBalancingData.Requirement == null || m_shopCategoryBalancingData.Requirement.Count < 1)
        {
            HandleLockState(false);
        }

        if (DIContainer.RequirementService.IsRequirementFulfilled(m_shopCategoryBalancingData.Requirement, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted()))
        {
            HandleLockState(false);
        }
        else
        {
            // The level text is filled before the tile is locked.
            InitializeLockedState();
            HandleLockState(true);
        }
    }

    private void HandleLockState(bool lockCategory)
    {
        m_lockedMarker.SetActive(lockCategory);
        m_categoryButton.enabled = !lockCategory;
        // Locked tiles are dimmed to 30 percent opacity and their button is disabled.
        m_categoryCanvasGroup.alpha = lockCategory ? 0.3f : 1.0f;

        // if category is locked we don't want CatalogMarker running
        if (lockCategory && m_notificationMarker.activeSelf)
        {
            m_notificationMarker.SetActive(false);
        }
    }

    private void InitializeLockedState()
    {
        // Only a MainQuestPart requirement gives a level text; without one the text keeps its
        // prefab value.
        var levelRequiremnt = m_shopCategoryBalancingData.Requirement.Find(requirement => requirement.RequirementType == RequirementType.MainQuestPart);
        if (levelRequiremnt != null)
        {
            m_requiredLevelText.text = DIContainer.LocaService.Tr("txt_level") + " " + levelRequiremnt.RequirementValue;
        }
    }

    void InitializeRelatedShopOffers()
    {
        // Clearing makes a repeated call rebuild the map rather than add to it.
        m_shopOfferForThisCategory.Clear();

        var shopOffers = m_shopUIScene.GetShopOffers(m_shopCategoryBalancingData.NameId);

        if (shopOffers == null || shopOffers.Count < 1)
            return;

        //Handle offers with slotId
        // sort by slot ID
        shopOffers.Sort((shopOfferBalancing1, shopOfferBalancing2) => shopOfferBalancing1.SlotId.CompareTo(shopOfferBalancing2.SlotId));

        List<ShopOfferBalancingData> remainingOffers = new List<ShopOfferBalancingData>();

        int IdOffset = 0;
        foreach (var shopOffer in shopOffers)
        {
            // handle slot conflicts by increasing the OfferSlotId by 1, so that no existing offer wil be replaced
            IdOffset = 0;
            // On a slot clash the offer moves to the next free key; e.g. SlotIds 1, 1, 2 end on
            // keys 1, 2, 3.
            while (m_shopOfferForThisCategory.ContainsKey(shopOffer.SlotId + IdOffset))
            {
                IdOffset++;
            }

            // Offers with a SlotId of zero or less go to the priority-ordered list instead.
            if (shopOffer.SlotId > 0 && !m_shopOfferForThisCategory.ContainsKey(shopOffer.SlotId + IdOffset))
            {
                m_shopOfferForThisCategory.Add(shopOffer.SlotId + IdOffset, shopOffer);
            }
            else
            {
                remainingOffers.Add(shopOffer);
            }
        }

        if (remainingOffers.Count < 1) return;

        //Handle offers with sot Priority
        // sort by sot priority
        remainingOffers.Sort( 
            (shopOfferBalancing1, shopOfferBalancing2) => shopOfferBalancing1.SortPriority.CompareTo(shopOfferBalancing2.SortPriority)
            );

        // reverse it so that we will inster the higher sort prio first in the dictionary, otherwise 2, 1 (inverted order of slotId 1, 2)
        remainingOffers.Reverse();

        // Remaining offers fill the free keys from 1 in falling priority; e.g. with keys 1 and 3
        // taken, priorities 9 and 5 land on keys 2 and 4.
        int nextFreeId = 1;

        foreach (var remainingOffer in remainingOffers)
        {
            while (m_shopOfferForThisCategory.ContainsKey(nextFreeId))
            {
                nextFreeId++;
            }
            m_shopOfferForThisCategory.Add(nextFreeId, remainingOffer);
            nextFreeId++;
        }

    }

    public void UpdateOffersInThisCategory()
    {
        // Refreshes only the offer elements made by the last InstantiateShopOffers.
        if (m_shopOfferUiElements != null && m_shopOfferUiElements.Count > 0)
        {
            foreach (var shopOfferUiElement in m_shopOfferUiElements)
            {
                shopOfferUiElement.RefreshSaleDependedDisplay();
            }
        }
    }

    void CleanUpPreviousOffers()
    {
        // Children are gathered into a list first, so neither transform is enumerated while its
        // children are being changed.
        List<GameObject> objectsToDelete = new List<GameObject>();

        foreach (Transform child in m_currencyOfferParent.transform)
        {
            objectsToDelete.Add(child.gameObject);
        }

        foreach (Transform child in m_vendorOfferParent.transform)
        {
            objectsToDelete.Add(child.gameObject);
        }

        for (int i = 0; i < objectsToDelete.Count; i++)
        {
            m_root.ReparentAndDestroy(objectsToDelete[i]);
        }

        // The element list is cleared with the objects, so UpdateOffersInThisCategory does not
        // touch destroyed offers.
        m_shopOfferUiElements.Clear();
    }

    void FetchRealMoneyOffers()
    {
        // A new dictionary drops the product ids and units of any earlier call.
        m_purchasableUnits = new Dictionary<string, PurchasableUnit>();

        // Without a provider no ids are collected and the tile does not wait.
        var balancingDataProvider = DIContainer.BalancingProvider.GetBalancingDataProvider<PurchasableUnitBalancingData>();
        if (balancingDataProvider != null)
        {
            foreach (var shopOfferBalancing in m_shopOfferForThisCategory)
            {
                if (shopOfferBalancing.Value.Price.Key != InventorySubType.RealMoney)
                    continue;

                PurchasableUnitBalancingData shopOfferBalancingData;
                if (balancingDataProvider.TryGetBalancingData(shopOfferBalancing.Value.NameId, out shopOfferBalancingData))
                {
                    string productId = ControllerContainer.InAppPurchaseController.GetCorrectProductId(shopOfferBalancingData);
                    string productIdDiscount = ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(shopOfferBalancingData);

                    if (!String.IsNullOrEmpty(productId))
                    {
                        // A product id shared by several offers is fetched once; null marks it as
                        // not fetched yet.
                        if (!m_purchasableUnits.ContainsKey(productId))
                        {
                            m_purchasableUnits.Add(productId, null);
                        }
                    }
                    if (!String.IsNullOrEmpty(productIdDiscount))
                    {
                        if (!m_purchasableUnits.ContainsKey(productIdDiscount))
                        {
                            m_purchasableUnits.Add(productIdDiscount, null);
                        }
                    }
                }
            }
        }

        // A category without real-money offers never enters the waiting state.
        IsWaitingForProductInfos = m_purchasableUnits.Count > 0;
        // Tries once at once, so data the controller already has ends the wait without waiting for
        // Update.
        UpdateProductInfoLoadingState();
    }

    bool TryToUpdatePurchasableUnits()
    {
        List<PurchasableUnit> purchasableUnits;
        // The keys are copied into a new list; a false result keeps the tile waiting until a later
        // poll.
        if (!ControllerContainer.InAppPurchaseController.TryGetPurchasableUnits(new List<string>(m_purchasableUnits.Keys), out purchasableUnits))
            return false;

        foreach (var purchasableUnit in purchasableUnits)
        {
            DebugLog.Log(GetType(), "Got purchasable unit: " + purchasableUnit);
            if (m_purchasableUnits.ContainsKey(purchasableUnit.ProductId))
            {
                m_purchasableUnits[purchasableUnit.ProductId] = purchasableUnit;
            }
            else
            {
                // Units for ids that were not requested are logged and not stored.
                DebugLog.Error(GetType(), "Fetched purchasable unit data for an unwanted product id: " + purchasableUnit.ProductId);
            }
        }

        return true;
    }
}
