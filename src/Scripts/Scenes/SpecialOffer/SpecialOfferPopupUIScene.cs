/*
 * Shows a special-offer popup with localized texts, artwork, item slots, the original and sale
 * prices with a discount percentage, and a countdown. Initialize stores the bundle and the close
 * callback, which OnPurchaseButtonPressed and the close handlers read later, so it must run before
 * them. From the start of adding until removal finishes, dragging of the camp camera is blocked. A
 * purchase goes through InAppPurchaseController and success triggers the Claim animation.
 * OnClosePopupAfterPurchase removes the popup, refreshes the offer list and the shortcuts, and
 * after the UI transition shows a success notification; either of its callbacks runs the stored
 * close callback.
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

public class SpecialOfferPopupUIScene : BaseUIScene
{
    #region Serialized Private Fields

    [SerializeField]
    private Image m_backgroundImage;
    [SerializeField]
    private Image m_buttonImage;
    [SerializeField]
    private Animator m_claimAnimator;
    [SerializeField]
    private TextMeshProUGUI m_offerHeaderNameText;
    [SerializeField]
    private TextMeshProUGUI m_timeLeftText;
    [SerializeField]
    private TextMeshProUGUI m_offerDescriptionText;
    [SerializeField]
    private TextMeshProUGUI m_purchaseButtonText; 
    [SerializeField]
    private TextMeshProUGUI m_offerOffPercentValue;
    [SerializeField]
    private TextMeshProUGUI m_originalPriceText;
    [SerializeField]
    private TextMeshProUGUI m_specialPriceText;
    [SerializeField]
    private List<SpecialOfferItemSlot> m_specialOfferItemSlots;

    #endregion

    #region Private Fields

    /// <summary>
    /// Invoked by either close path and by the success notification after a purchase; may be null.
    /// </summary>
    private Action m_onSpecialOfferPopupClosed;
    private SpecialOfferBundleData m_specialOfferBundleData;
     
    #endregion

    #region Lifycycle Methods

    protected override void Awake()
    {
        base.Awake();
        m_root.Registry.AddMonoBehaviour(this);

        m_uiChild.AddStarted.AddListener(() =>
        {
            // The camp or its scroll camera may be absent from the registry, so both are checked
            // before blocking drag.
            if(m_camp != null && m_camp.CameraScrollCamp != null)
            {
                m_camp.CameraScrollCamp.BlockedDrag = true;               
            }
        });

        m_uiChild.RemoveFinished.AddListener(() =>
        {
            if (m_camp != null && m_camp.CameraScrollCamp != null)
            {
                m_camp.CameraScrollCamp.BlockedDrag = false;
            }
        });
    }

    #endregion

    #region Private Properties
    /// <summary>
    /// Looked up in the registry on every access rather than cached.
    /// </summary>
    private Camp m_camp { get { return m_root.Registry.GetMonoBehaviour<Camp>(); } }
    private ResourcesUIElement m_resourcesUiElement { get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); } }
    #endregion

    #region Public Methods

    public void Initialize(SpecialOfferBundleData specialOfferBundleData, Action onSpecialOfferPopupClosed)
    {
        // A null bundle returns early and leaves the previous contents and stored callback in
        // place.
        if(specialOfferBundleData == null)
        {
            return;
        }

        m_specialOfferBundleData = specialOfferBundleData;
        m_onSpecialOfferPopupClosed = onSpecialOfferPopupClosed;

        m_offerHeaderNameText.text = DIContainer.LocaService.Tr(specialOfferBundleData.m_SpecialOfferBalancingData.LocaHeaderIdent);
        m_offerDescriptionText.text = DIContainer.LocaService.Tr(specialOfferBundleData.m_SpecialOfferBalancingData.LocaDescIdent);
        m_purchaseButtonText.text = DIContainer.LocaService.Tr(specialOfferBundleData.m_SpecialOfferBalancingData.LocaButtonIdent);

        InitializeSpecialOfferImages(specialOfferBundleData.m_SpecialOfferBalancingData);
        IntializeSpecialOfferItemSlots(specialOfferBundleData.m_SpecialOfferBalancingData);
        IntializePriceDisplay(specialOfferBundleData);

        m_root.WaitForGameObjectEnabled(gameObject, () =>
        {
            // Starts the offer timer, which writes into m_timeLeftText and receives
            // OnCloseButtonPressed as its callback, once the popup is active so the coroutine can
            // run.
            StartCoroutine(ControllerContainer.SpecialOfferController.DisplayOfferTimer(specialOfferBundleData, m_timeLeftText, OnCloseButtonPressed));
        });
    }

    private void InitializeSpecialOfferImages(SpecialOfferBalancingData specialOfferBalancingData)
    {
        Sprite spriteToUse = null; 
        // A sprite that isn't found leaves the image as it was.
        if(DIContainer.AssetService.TryGetInterfaceSprite(specialOfferBalancingData.BackgroundArtworkName, out spriteToUse))
        {
            m_backgroundImage.sprite = spriteToUse;
            m_backgroundImage.SetNativeSize();
        }

        if (DIContainer.AssetService.TryGetInterfaceSprite(specialOfferBalancingData.ButtonSpriteName, out spriteToUse))
        {
            m_buttonImage.sprite = spriteToUse;
            m_buttonImage.SetNativeSize();
        }
    }

    private void IntializeSpecialOfferItemSlots(SpecialOfferBalancingData specialOfferBalancingData)
    {
        // Each slot looks up its m_SlotId in ContentSlots; a slot with no entry, or with no
        // ContentSlots at all, is hidden.
        for(int i = 0; i < m_specialOfferItemSlots.Count; ++ i)
        {
            string lootBalancingId = string.Empty;

            if(specialOfferBalancingData.ContentSlots != null && specialOfferBalancingData.ContentSlots.TryGetValue(m_specialOfferItemSlots[i].m_SlotId, out lootBalancingId))
            {
                m_specialOfferItemSlots[i].m_ItemSlotRoot.SetActive(true);

                // Resolves the slot's loot from its chest id, using the current character, the
                // unsorted inventory and the offer's level range.
                LootBalancingData lootBalancingData = DIContainer.LootService.GetLootFromChest(
                    lootBalancingId, 
                    m_root.Character.GetFullCharacterData(), 
                    m_root.Inventory.GetAllDataUnsorted(), 
                    specialOfferBalancingData.MinLevelRange, 
                    specialOfferBalancingData.MaxLevelRange);
                     

                // A slot whose loot resolves to null is hidden and logged, and the loop moves on
                // to the next slot.
                if (lootBalancingData == null)
                {
                    m_specialOfferItemSlots[i].m_ItemSlotRoot.SetActive(false);
                    DebugLog.Error(GetType(), String.Format("Lootbalancing from chest id: {0} is null!", lootBalancingId));
                    continue;
                }

                // Shows at least 1; for example, a loot Value of 0 displays as "1".
                m_specialOfferItemSlots[i].m_AmountText.text = Math.Max(1, lootBalancingData.Value).ToString();

                string itemIconName = string.Empty;
                // An IconSlots entry for this slot swaps the inventory blind for a custom sprite;
                // only one of the two stays visible.
                bool isCustomImage = specialOfferBalancingData.IconSlots != null && specialOfferBalancingData.IconSlots.TryGetValue(m_specialOfferItemSlots[i].m_SlotId, out itemIconName);
                m_specialOfferItemSlots[i].m_InventoryBlind.gameObject.SetActive(!isCustomImage);
                m_specialOfferItemSlots[i].m_ItemCustomImage.gameObject.SetActive(isCustomImage);

                if (isCustomImage)
                {
                    Sprite spriteToUse = null;
                    if (DIContainer.AssetService.TryGetInterfaceSprite(itemIconName, out spriteToUse))
                    {
                        m_specialOfferItemSlots[i].m_ItemCustomImage.sprite = spriteToUse;
                        m_specialOfferItemSlots[i].m_ItemCustomImage.SetNativeSize();
                    }
                }
                else
                {
                    m_specialOfferItemSlots[i].m_InventoryBlind.Initialize(DIContainer.LootService.GetInventoryDataFromLootBalancingData(lootBalancingData, 1, String.Empty),
                                null, new InventoryBlind.InventoryBlindSettings(false, false, true));
                }
            }
            else
            {
                m_specialOfferItemSlots[i].m_ItemSlotRoot.SetActive(false);
            }
        }
    }

    private void IntializePriceDisplay(SpecialOfferBundleData specialOfferBundleData)
    {
        // With no purchasable unit, fixed price strings and the "$" currency code fill in for the
        // missing store data.
        string originalPrice = specialOfferBundleData.m_OriginalPurchasableUnit != null ? specialOfferBundleData.m_OriginalPurchasableUnit.Price : "29.99";
        string salePrice = specialOfferBundleData.m_SalePurchasableUnit != null ? specialOfferBundleData.m_SalePurchasableUnit.Price : "4.99";

        decimal originalPricelocalizedPrice = new decimal(0);
        // decimal.TryParse uses the current culture and yields 0 when parsing fails, which then
        // leads to the "0" discount below.
        decimal.TryParse(originalPrice, out originalPricelocalizedPrice);

        decimal salePricelocalizedPrice = new decimal(0);
        decimal.TryParse(salePrice, out salePricelocalizedPrice);


        m_originalPriceText.text = DIContainer.FormattingHelper.FormatCurrency(
            originalPricelocalizedPrice,
            specialOfferBundleData.m_OriginalPurchasableUnit != null ? specialOfferBundleData.m_OriginalPurchasableUnit.CurrencyCode : "$");

        m_originalPriceText.fontStyle = FontStyles.Strikethrough;

        m_specialPriceText.text = DIContainer.FormattingHelper.FormatCurrency(
            salePricelocalizedPrice,
            specialOfferBundleData.m_SalePurchasableUnit != null ? specialOfferBundleData.m_SalePurchasableUnit.CurrencyCode : "$");


        // For example, an original price of 20 and a sale price of 5 give 5/20*100-100 = -75,
        // shown as "75".
        if(originalPricelocalizedPrice > new decimal(0) && salePricelocalizedPrice > new decimal(0))
        {
            m_offerOffPercentValue.text = Math.Abs(Math.Round((salePricelocalizedPrice / originalPricelocalizedPrice) * 100 - 100)).ToString();
        }
        else
        {
            // Shows "0" when either price is not positive, which also avoids dividing by zero.
            m_offerOffPercentValue.text = "0";
        }
    }
      

    public void OnCloseButtonPressed()
    {
        ControllerContainer.UiStack.Back();
    }

    public void CloseSpecialOfferPopup()
    {
        // Removes the popup, then runs the stored close callback if one was given.
        m_uiRoot.RemoveUiState();

        if (m_onSpecialOfferPopupClosed != null)
        {
            m_onSpecialOfferPopupClosed.Invoke();
        }
    }

    public void OnClosePopupAfterPurchase()
    {
        m_uiRoot.RemoveUiState();

        // Also removes the next UiStack entry, then rebuilds the offer list so the shortcuts are
        // refreshed from the updated data.
        ControllerContainer.UiStack.RemoveNextObjectFromStack();
        ControllerContainer.SpecialOfferController.UpdateSpecialOfferDataList();
        m_resourcesUiElement.SpecialOfferShortcuts.UpdateSpecialOfferShortcuts(ControllerContainer.SpecialOfferController.SpecialOfferBundleDataList);

        // The success notification waits until the UI root transition ends.
        m_root.WaitForUiRootTransition(() =>
        {
            string notificationPopupText = string.Empty;

            notificationPopupText = "ui_popup_specialoffer_successful_purchase";

            DIContainer.PopupService.DisplayNotificationPopup(
                notificationPopupText, () =>
                {
                    if (m_onSpecialOfferPopupClosed != null)
                    {
                        m_onSpecialOfferPopupClosed.Invoke();
                    }
                }, () =>
                {
                    if (m_onSpecialOfferPopupClosed != null)
                    {
                        m_onSpecialOfferPopupClosed.Invoke();
                    }
                });
        });
    }


    public void OnPurchaseButtonPressed()
    {
        // Logs "<NameId>_clicked" before buying with the sale unit; "_completed" is logged only in
        // the success callback, after the Claim trigger.
        DIContainer.GetAnalyticsSystem().LogEventWithParameters(m_specialOfferBundleData.m_SpecialOfferBalancingData.NameId + "_clicked", DIContainer.AnalyticsHelper.GetStandardPayload());
        ControllerContainer.InAppPurchaseController.HandleInAppPurchase(m_specialOfferBundleData.m_SalePurchasableUnit, 
            (transactionData) =>
            {
                m_claimAnimator.SetTrigger("Claim");   
                DIContainer.GetAnalyticsSystem().LogEventWithParameters(m_specialOfferBundleData.m_SpecialOfferBalancingData.NameId + "_completed", DIContainer.AnalyticsHelper.GetStandardPayload());
            });    
    }

    #endregion

    /// <summary>
    /// An inspector-configured item slot; m_SlotId is the key used in both ContentSlots and
    /// IconSlots.
    /// </summary>
    [Serializable]
    private class SpecialOfferItemSlot
    {
        public int m_SlotId;
        public GameObject m_ItemSlotRoot;
        public TextMeshProUGUI m_AmountText;
        public InventoryBlind m_InventoryBlind;
        public Image m_ItemCustomImage;
    }

}
