/*
 * Drives the header bar shown above a shop category's offers: the title, an announcer line, a
 * restock countdown and a restock price. Initialize must run first; it stores the scene and
 * balancing data, then hooks UpdateRestockTimer and DisplayRestockPopup onto the root's restock
 * timer for non-currency categories. A restock goes through ShopUIScene.LoadShopOfferLoot with
 * this category's NameId, and OnShopCategoryRestock refreshes the offers and the timer. The
 * scene's back handling calls RemoveTimerListeners to unhook the timer callbacks.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;

using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

public class ShopTopBarUIElement : MonoBehaviour
{
    #region Members

    [SerializeField]
    private TMPro.TextMeshProUGUI m_shopHeaderText, m_announcerText, m_restockTimerText, m_restockPriceText;

    [SerializeField]
    private Image m_restockPriceImage;

    private Root m_root;

    private ShopUIScene m_shopUIScene;

    private ShopCategoryBalancingData m_shopCategoryBalancingData;

    private CurrencyTimer m_shopCategoryCurrencyTimer;

    /// <summary>
    /// Stays at its default value for currency categories, because Initialize returns before the
    /// price is computed.
    /// </summary>
    private KeyValuePair<InventorySubType,float> m_currentRestockPrice = new KeyValuePair<InventorySubType, float>();

    #endregion

    #region Public Methods

    public void Initialize(ShopCategoryBalancingData shopCategoryBalancingData, ShopUIScene shopUIScene)
    {
        // The root is fetched lazily here, and UpdateAnnouncerText relies on it being set before
        // it is called.
        if(m_root == null)
        {
            m_root = Root.Instance;
        }

        m_shopUIScene = shopUIScene;

        m_shopCategoryBalancingData = shopCategoryBalancingData;

        m_shopHeaderText.text = DIContainer.LocaService.Tr("ui_menu_camp_feature_shop") + " - " + DIContainer.LocaService.Tr(m_shopCategoryBalancingData.LocaId);

        UpdateAnnouncerText();

        // Currency categories have no restock timer or price, so their restock texts are left
        // untouched.
        if (m_shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.CURRENCY)
        {
            return;
        }

        m_shopCategoryCurrencyTimer = m_root.GetShopCategoryRestockTimer(m_shopCategoryBalancingData.NameId);

        if(m_shopCategoryCurrencyTimer != null)
        {
            // Each call to Initialize adds these actions again; RemoveTimerListeners removes one
            // registration of each.
            m_shopCategoryCurrencyTimer.AddTimerChangeAction(UpdateRestockTimer);
            m_shopCategoryCurrencyTimer.AddTimerFinishedAction(DisplayRestockPopup);
            UpdateRestockTimer(m_shopCategoryCurrencyTimer.GetCurrentlyElapsedTime());
        }

        // The price grows linearly with the server's restock count, for example a base of 100, an
        // increase of 50 and 2 restocks give 100 + 2 * 50 = 200, paid in the currency given by
        // RestockPrice.Key.
        float restockPrice = shopCategoryBalancingData.RestockPrice.Value + (shopUIScene.GetNumberOfRestocks(shopCategoryBalancingData.NameId) * shopCategoryBalancingData.RestockPriceIncrease.Value);
        m_currentRestockPrice = new KeyValuePair<InventorySubType, float>(shopCategoryBalancingData.RestockPrice.Key, restockPrice);
        InitializeRestockPrice(m_currentRestockPrice);
    }

    private void DisplayRestockPopup()
    {
        // Confirming the popup runs RestockCategory directly, without the currency check done by
        // OnRestockButtonPressed.
        DIContainer.PopupService.DisplayConfirmationPopup(DIContainer.LocaService.Tr("txt_restock_invalid_header"), DIContainer.LocaService.Tr("txt_restock_invalid"), RestockCategory);
    }

    private void UpdateAnnouncerText()
    {
        // Scans every shop offer and keeps only those in this category whose display requirements
        // the character and inventory meet.
        List<ShopOfferBalancingData> shopOffersForCategory = DIContainer.BalancingProvider.GetBalancingDataProvider<ShopOfferBalancingData>().GetBalancingDataList();
         
        bool isPurchaseEventOn = false;
        bool isDiscountAvailable = false;

        for (int i = 0; i < shopOffersForCategory.Count; i++)
        {
            if (!shopOffersForCategory[i].CategoryId.Equals(m_shopCategoryBalancingData.NameId) ||
                !DIContainer.RequirementService.IsRequirementFulfilled(shopOffersForCategory[i].DisplayRequirements, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted()))
            {
                continue;
            }
  
            EventBalancingData purchaseEventForShopOffer = null;
            // The first visible offer with an active purchase event wins and stops the scan, so
            // event text takes priority over sale text.
            if (DIContainer.EventHelper.TryGetActivePurchaseEventForShopOffer(shopOffersForCategory[i].NameId, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), ref ControllerContainer.Account.m_PurchaseEventData, out purchaseEventForShopOffer))
            {
                m_announcerText.text = string.Format(DIContainer.LocaService.Tr("txt_announcer_shop_event_prefix"), DIContainer.LocaService.Tr(purchaseEventForShopOffer.Headline)); ;
                isPurchaseEventOn = true;
                break;
            }
            else if(!isDiscountAvailable && DIContainer.ShopHelper.IsDiscountAvailable(m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), shopOffersForCategory[i]))
            {
                isDiscountAvailable = true;
            }
        }

        if(!isPurchaseEventOn)
        {
            m_announcerText.text = DIContainer.LocaService.Tr(isDiscountAvailable ? m_shopCategoryBalancingData.SaleAnnouncerLocaId : m_shopCategoryBalancingData.DefaultAnnouncerLocaId);
        }
    }

    private void UpdateRestockTimer(int timerInSeconds)
    {   
        // While the timer still holds currency, the countdown is shown as zero instead of the
        // remaining time.
        if(m_shopCategoryCurrencyTimer.GetCurrentCurrencyValue() > 0)
        {
            timerInSeconds = 0;
        }

        // TimeSpan formatting shows hours, minutes and seconds, for example 3725 seconds becomes
        // 01:02:05.
        m_restockTimerText.text = DIContainer.LocaService.Tr("txt_restock_in") + " " + TimeSpan.FromSeconds(timerInSeconds);
    }

    private void InitializeRestockPrice(KeyValuePair<InventorySubType, float> restockPrice)
    {
        // The cast truncates the price, so 149.9 is shown as 149.
        m_restockPriceText.text = DIContainer.FormattingHelper.FormatNumberToDK((int)restockPrice.Value);
        ControllerContainer.ShopData.SetCurrencySprite(m_restockPriceImage, restockPrice.Key);
    }
    #endregion

    public void OnRestockButtonPressed()
    {
        float price;
        // The out value from the currency check is the price that is passed on to the missing
        // currency popup.
        if (!ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_currentRestockPrice, out price))
        {
            DIContainer.PopupService.DisplayMissingCurrencyPopup(m_currentRestockPrice, price, DIContainer.LocaService.Tr("txt_shop_offer_restock_category"), "Menu_Shop");
            return;
        }

        RestockCategory();
    }

    public void RestockCategory()
    {
        // Passing the category NameId makes the server request a restock of this category rather
        // than a plain loot load.
        m_shopUIScene.LoadShopOfferLoot(OnShopCategoryRestock, m_shopCategoryBalancingData.NameId);
    }

    private void OnShopCategoryRestock(bool successful)
    {
        if (successful)
        {
            // Reinstantiating the offers also calls Initialize on this bar through UpdateTopBar,
            // so the price is recalculated with the new restock count.
            m_shopUIScene.UpdateOfferInShopCategory(m_shopCategoryBalancingData, true);
            if(m_shopCategoryCurrencyTimer != null)
            {
                m_shopCategoryCurrencyTimer.FetchUpdateFromCharacter();
            }
        }
        else
        {
            DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
        }
    }

    public void RemoveTimerListeners()
    {
        if(m_shopCategoryCurrencyTimer != null)
        {
            m_shopCategoryCurrencyTimer.RemoveTimerChangeAction(UpdateRestockTimer);
            m_shopCategoryCurrencyTimer.RemoveTimerFinishedAction(DisplayRestockPopup);
        }
    }
}
