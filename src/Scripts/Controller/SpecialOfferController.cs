/*
 * Builds the list of special offers to show the current character from balancing data and account
 * state, attaches store purchasable units to each, and then shows them one by one as popups.
 * UpdateSpecialOfferDataList filters the offers and sorts them by DisplayPrio. It then requests
 * the product and discount units for those offers, and only a successful request lets the popup
 * chain start. DisplaySpecialOffers resets the shared index m_lastDisplaySpecialOfferCounter and
 * DisplayNextSpecialOffer advances it. Each popup's close callback calls DisplayNextSpecialOffer
 * again, so the chain ends, and the caller's callback runs, once the index passes the end of the
 * list. Offers that need server activation are activated through the web client before they are
 * shown, and offers already shown this session are skipped. DisplayOfferTimer is a coroutine that
 * counts an offer's remaining time down on a text field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Shop;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;

public class SpecialOfferController
{
    /// <summary>
    /// Keys from GetKeyForSpecialOfferData for offers whose popup state was entered this session;
    /// no member of this class removes entries, so an offer is shown automatically at most once per
    /// instance.
    /// </summary>
    private readonly HashSet<string> m_displayedSpecialOffers = new HashSet<string>();

    /// <summary>
    /// Current offers sorted ascending by DisplayPrio; null until UpdateSpecialOfferDataList first
    /// runs, and replaced by a new list on every update.
    /// </summary>
    private List<SpecialOfferBundleData> m_specialOfferBundleDataList;
    /// <summary>
    /// Index of the next offer the popup chain will look at. DisplaySpecialOffers sets it to 0,
    /// DisplayNextSpecialOffer increments it before showing anything, and
    /// UpdateSpecialOfferDataList lowers it when the list grows.
    /// </summary>
    private int m_lastDisplaySpecialOfferCounter;
    /// <summary>
    /// Filled through the out parameter of InAppPurchaseController.TryGetPurchasableUnits; offers
    /// find their units here by ProductId.
    /// </summary>
    private List<PurchasableUnit> m_purchasableUnits = new List<PurchasableUnit>();
    /// <summary>
    /// Result of the last purchasable-unit request; when false, DisplaySpecialOffers calls its
    /// callback at once and shows no popups.
    /// </summary>
    private bool m_specialOffersReadyToDisplay;


    public List<SpecialOfferBundleData> SpecialOfferBundleDataList
    {
        get { return this.m_specialOfferBundleDataList; }
    }

    private Root m_root
    {
        get { return Root.Instance; }
    }

    /// <summary>
    /// These scene accessors look the component up in the registry on every access instead of
    /// caching it.
    /// </summary>
    private UIRoot m_uiRoot
    {
        get { return this.m_root.Registry.GetMonoBehaviour<UIRoot>(); }
    }

    private SpecialOfferPopupUIScene m_specialOfferPopupUiScene
    {
        get { return this.m_root.Registry.GetMonoBehaviour<SpecialOfferPopupUIScene>(); }
    }

    private ResourcesUIElement m_resourcesUiElement
    {
        get { return this.m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
    }

    /// <summary>
    /// Rebuilds the offer list, requests store units for it, and attaches them only when that
    /// request succeeds. If the list grew by n offers, the display index moves back by n, so the
    /// index can go negative. For example, index 1 with a list that grows from 2 to 4 gives -1, and
    /// DisplayNextSpecialOffer then ends the chain with an error log.
    /// </summary>
    public void UpdateSpecialOfferDataList()
    {
        // Zero on the first call, when no list has been built yet.
        int previousAmountOfOffers = this.m_specialOfferBundleDataList != null ? this.m_specialOfferBundleDataList.Count : 0;

        this.m_specialOfferBundleDataList = this.GetAllValidSpecialOffersToDisplay();
        // Must follow the list assignment, because TryGetPurchasableUnits reads
        // m_specialOfferBundleDataList.
        this.m_specialOffersReadyToDisplay = this.TryGetPurchasableUnits();

        if (this.m_specialOffersReadyToDisplay)
        {
            this.UpdateSpecialOfferBundleDataWithPurchasableUnits();

            // Only growth adjusts the index; a shrinking list leaves it unchanged.
            if (previousAmountOfOffers < this.m_specialOfferBundleDataList.Count) {

                int newAmountOfOffers = this.m_specialOfferBundleDataList.Count - previousAmountOfOffers;

                this.m_lastDisplaySpecialOfferCounter -= newAmountOfOffers;

            }
        }
    }

    /// <summary>
    /// Checks every balancing entry through AddSpecialOfferWhenValidToDisplay, which can also add
    /// default entries to the account's offer dictionary. It then sorts ascending by DisplayPrio,
    /// so lower values come first. List.Sort is not stable, so offers with equal DisplayPrio can
    /// come in any order.
    /// </summary>
    private List<SpecialOfferBundleData> GetAllValidSpecialOffersToDisplay()
    {
        Dictionary<string, SpecialOfferData> specialOffersDataFromCharacter = ControllerContainer.Account.m_SpecialOfferData;
        List<InventoryData> inventoryList = this.m_root.Inventory.GetAllDataUnsorted();
        CharacterData characterData = this.m_root.Character.GetFullCharacterData();
        List<SpecialOfferBalancingData> specialOffersBalancingDataList = DIContainer.BalancingProvider.GetBalancingDataProvider<SpecialOfferBalancingData>().GetBalancingDataList();
        List<SpecialOfferBundleData> activeSpecialOffers = new List<SpecialOfferBundleData>();

        for (int i = 0; i < specialOffersBalancingDataList.Count; i++) {
            this.AddSpecialOfferWhenValidToDisplay(ref specialOffersDataFromCharacter, inventoryList, characterData, specialOffersBalancingDataList[i], activeSpecialOffers);
        }

        if (activeSpecialOffers.Count > 0) {
            activeSpecialOffers.Sort((specialOfferBundleData1, specialOfferBundleData2) => specialOfferBundleData1.m_SpecialOfferBalancingData.DisplayPrio.CompareTo(specialOfferBundleData2.m_SpecialOfferBalancingData.DisplayPrio));
        }

        return activeSpecialOffers;
    }

    /// <summary>
    /// A null or empty list returns true without a store request. DisplaySpecialOffers then finds
    /// Count 0 and only calls its callback. Otherwise each offer with PurchasableUnitBalancingData
    /// adds its product id and its discount id, duplicates skipped, so the capacity allows at most
    /// two ids per offer.
    /// </summary>
    private bool TryGetPurchasableUnits()
    {
        if (this.m_specialOfferBundleDataList == null || this.m_specialOfferBundleDataList.Count == 0) {

            return true;
        }

        List<string> purchasableUnitsToRequest = new List<string>(this.m_specialOfferBundleDataList.Count * 2);

        for (int specialOfferIndex = 0; specialOfferIndex < this.m_specialOfferBundleDataList.Count; specialOfferIndex++) {

            if (this.m_specialOfferBundleDataList[specialOfferIndex].PurchasableUnitBalancingData != null) {

                PurchasableUnitBalancingData purchasableUnitBalancingData = this.m_specialOfferBundleDataList[specialOfferIndex].PurchasableUnitBalancingData;

                string purchasableUnitId = ControllerContainer.InAppPurchaseController.GetCorrectProductId(purchasableUnitBalancingData);
                string discountPurchasableUnitId = ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(purchasableUnitBalancingData);

                if (!purchasableUnitsToRequest.Contains(purchasableUnitId)) {

                    purchasableUnitsToRequest.Add(purchasableUnitId);
                }

                if (!purchasableUnitsToRequest.Contains(discountPurchasableUnitId)) {

                    purchasableUnitsToRequest.Add(discountPurchasableUnitId);
                }
            }
        }

        // The bool returned here becomes m_specialOffersReadyToDisplay, and the out argument
        // overwrites m_purchasableUnits.
        return ControllerContainer.InAppPurchaseController.TryGetPurchasableUnits(purchasableUnitsToRequest, out this.m_purchasableUnits);
    }

    /// <summary>
    /// Resolves the ids the same way TryGetPurchasableUnits does, so they match the requested
    /// units. List.Find yields the type's default value when no unit has the id, so an offer can
    /// end up without an original or sale unit.
    /// </summary>
    private void UpdateSpecialOfferBundleDataWithPurchasableUnits()
    {
        // Guards against the request having left the out list null.
        if (this.m_purchasableUnits == null) {

            return;
        }

        for (int specialOfferIndex = 0; specialOfferIndex < this.m_specialOfferBundleDataList.Count; specialOfferIndex++) {

            PurchasableUnitBalancingData purchasableUnitBalancingData = this.m_specialOfferBundleDataList[specialOfferIndex].PurchasableUnitBalancingData;

            if (purchasableUnitBalancingData == null) {

                continue;
            }

            string productIdToUpdate = ControllerContainer.InAppPurchaseController.GetCorrectProductId(purchasableUnitBalancingData);
            string discountProductIdToUpdate = ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(purchasableUnitBalancingData);

            this.m_specialOfferBundleDataList[specialOfferIndex].m_OriginalPurchasableUnit = this.m_purchasableUnits.Find(purchaseUnit => purchaseUnit.ProductId == productIdToUpdate);
            this.m_specialOfferBundleDataList[specialOfferIndex].m_SalePurchasableUnit = this.m_purchasableUnits.Find(purchaseUnit => purchaseUnit.ProductId == discountProductIdToUpdate);
        }
    }

    /// <summary>
    /// The key combines the offer with the character name, and a missing key first gets a default
    /// SpecialOfferData, so the TryGetValue below finds it. A non-Upsight offer that passes
    /// IsSpecialOfferValid is added as is. Any other offer, Upsight ones included, is added only if
    /// its duration can be started; it is then flagged for server activation.
    /// </summary>
    private void AddSpecialOfferWhenValidToDisplay(ref Dictionary<string, SpecialOfferData> specialOfferDataList, List<InventoryData> inventoryList, CharacterData characterData, SpecialOfferBalancingData specialOfferBalancingData, List<SpecialOfferBundleData> activeSpecialOffers)
    {
        string specialOfferDataKey = DIContainer.ShopHelper.GetKeyForSpecialOfferData(specialOfferBalancingData, this.m_root.Character.GetCharacterName());

        if (!specialOfferDataList.ContainsKey(specialOfferDataKey)) {

            specialOfferDataList.Add(specialOfferDataKey, new SpecialOfferData());
        }

        SpecialOfferData specialOfferData;
        if (specialOfferDataList.TryGetValue(specialOfferDataKey, out specialOfferData)) {

            bool isSpecialOfferValid = false;
            bool hasToBeActivatedOnTheServer = false;

            // Only consider "real" special offers that are shown on the SO popup and not show upsight SO "banners"
            if (!specialOfferBalancingData.IsUpsightSO && DIContainer.ShopHelper.IsSpecialOfferValid(specialOfferBalancingData, characterData, inventoryList, specialOfferData, ControllerContainer.Account.m_PlayerVipData, specialOfferDataList, DIContainer.ShopHelper, ControllerContainer.Account.m_LastRealMoneyPurchaseTimestamp)) {

                isSpecialOfferValid = true;
            }
            else if (DIContainer.ShopHelper.CanSpecialOfferDurationBeStarted(specialOfferData, specialOfferBalancingData, characterData, inventoryList, ControllerContainer.Account.m_PlayerVipData, specialOfferDataList, DIContainer.ShopHelper, ControllerContainer.Account.m_LastRealMoneyPurchaseTimestamp)) {

                isSpecialOfferValid = true;
                hasToBeActivatedOnTheServer = true;
                // Local start time so the offer has an activation time before the server replies;
                // ActivateSpecialOfferDuration replaces it with the server timestamp.
                specialOfferData.OfferActivationTimeStamp = DIContainer.TimingService.GetCurrentTimestamp();
            }

            if (isSpecialOfferValid) {

                activeSpecialOffers.Add(new SpecialOfferBundleData {
                    m_SpecialOfferBalancingData = specialOfferBalancingData,
                    m_SpecialOfferData = specialOfferData,
                    m_HasToBeActivatedOnTheServer = hasToBeActivatedOnTheServer
                });
            }
        }
    }

    /// <summary>
    /// Duplicate keys leave the set unchanged.
    /// </summary>
    private void AddDisplayedSpecialOffer(string specialOfferName)
    {
        if (!this.m_displayedSpecialOffers.Contains(specialOfferName)) {

            this.m_displayedSpecialOffers.Add(specialOfferName);
        }
    }

    private bool WasSpecialOfferDisplayedThisSession(string specialOfferName)
    {
        return this.m_displayedSpecialOffers.Contains(specialOfferName);
    }

    /// <summary>
    /// Writes the server activation time into the account's entry for the key, creating an entry
    /// with the character id if none exists. When given, the bundle's own SpecialOfferData is also
    /// set, so a popup timer started from the bundle counts from server time.
    /// </summary>
    private void ActivateSpecialOfferDuration(string specialOfferDataKey, string characterId, long currentServerTimestamp, SpecialOfferBundleData specialOfferBundleDataToUpdate = null)
    {
        if (ControllerContainer.Account.m_SpecialOfferData.ContainsKey(specialOfferDataKey)) {

            ControllerContainer.Account.m_SpecialOfferData[specialOfferDataKey].OfferActivationTimeStamp = currentServerTimestamp;
        }
        else {

            ControllerContainer.Account.m_SpecialOfferData.Add(specialOfferDataKey, new SpecialOfferData {
                Character = characterId,
                OfferActivationTimeStamp = currentServerTimestamp
            });
        }

        if (specialOfferBundleDataToUpdate != null) {

            specialOfferBundleDataToUpdate.m_SpecialOfferData.OfferActivationTimeStamp = currentServerTimestamp;
        }
    }


    /// <summary>
    /// The shortcuts are refreshed even when popups are off. Popups start only when there is at
    /// least one offer, the stored int "SpecialOfferPopupsActive?" (default 1) equals 1, and
    /// m_DisableSpecialOffers is false. In every other case the callback, if given, runs at once.
    /// </summary>
    public void DisplaySpecialOffers(Action onLastSpecialOfferClosed)
    {
        this.UpdateSpecialOfferDataList();

        if (!this.m_specialOffersReadyToDisplay)
        {
            if (onLastSpecialOfferClosed != null)
            {
                onLastSpecialOfferClosed();
            }

            return;
        }

        this.m_lastDisplaySpecialOfferCounter = 0;
        this.m_resourcesUiElement.SpecialOfferShortcuts.UpdateSpecialOfferShortcuts(this.m_specialOfferBundleDataList);

        if (this.m_specialOfferBundleDataList.Count > 0 && DIContainer.StorageService.GetInt("SpecialOfferPopupsActive?", 1) == 1 && !this.m_root.m_DisableSpecialOffers)
        {
            this.DisplayNextSpecialOffer(onLastSpecialOfferClosed);
        }
        else
        {
            if (onLastSpecialOfferClosed != null)
            {
                onLastSpecialOfferClosed();
            }
        }
    }

    /// <summary>
    /// Runs after the UI root transition. An index outside the list ends the chain and invokes the
    /// callback once. Example with three offers where the second was shown earlier this session:
    /// index 0 shows A. Closing A gives index 1, which skips B through recursion, so index 2 shows
    /// C. Closing C gives index 3, which is at least 3, so the callback runs.
    /// </summary>
    private void DisplayNextSpecialOffer(Action onLastSpecialOfferClosed)
    {
        this.m_root.WaitForUiRootTransition(
            () =>
            {
                if (this.m_lastDisplaySpecialOfferCounter >= this.m_specialOfferBundleDataList.Count || this.m_lastDisplaySpecialOfferCounter < 0)
                {
                    if (this.m_lastDisplaySpecialOfferCounter < 0)
                    {
                        DebugLog.Error(this.GetType(), "m_lastDisplaySpecialOfferCounter is smaller than zero.");
                    }

                    if (onLastSpecialOfferClosed != null)
                    {
                        onLastSpecialOfferClosed();
                    }
                }
                else
                {
                    SpecialOfferBundleData specialOfferToDisplay = this.m_specialOfferBundleDataList[this.m_lastDisplaySpecialOfferCounter];
                    // A null entry gets an empty key and is skipped below.
                    string specialOfferDataKey = specialOfferToDisplay != null ? DIContainer.ShopHelper.GetKeyForSpecialOfferData(specialOfferToDisplay.m_SpecialOfferBalancingData, this.m_root.Character.GetCharacterName()) : string.Empty;

                    // Incremented before any asynchronous step so that the popup's close callback,
                    // which re-enters this method, reads the next index.
                    this.m_lastDisplaySpecialOfferCounter++;

                    if (specialOfferToDisplay != null && !this.WasSpecialOfferDisplayedThisSession(specialOfferDataKey))
                    {
                        // Offers found by CanSpecialOfferDurationBeStarted are activated on the
                        // server first. The spinner reason stays until the response callback
                        // removes it, and the popup and the "_shown" analytics event happen only
                        // inside that callback.
                        if (specialOfferToDisplay.m_HasToBeActivatedOnTheServer)
                        {
                            ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("ActivateSpecialOffer");
                            DIContainer.SACWebClient.ActivateSpecialOffer((ActivateSpecialOfferResponseDto response) =>
                            {
                                this.ActivateSpecialOfferDuration(specialOfferDataKey, this.m_root.Character.GetCharacterName(), response.Timestamp, specialOfferToDisplay);

                                this.m_resourcesUiElement.SpecialOfferShortcuts.UpdateSpecialOfferShortcuts(this.m_specialOfferBundleDataList);
                                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("ActivateSpecialOffer");
                                this.ShowSpecialOfferPopup(onLastSpecialOfferClosed, specialOfferToDisplay, specialOfferDataKey);

                                // Log shown
                                DIContainer.GetAnalyticsSystem().LogEventWithParameters(specialOfferToDisplay.m_SpecialOfferBalancingData.NameId + "_shown",
                                                                                        DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(new Dictionary<string, string>
                                                                                        {
                                                                                            {"opened_manually", "false"}
                                                                                        }));
                            }, this.m_root.Character.GetCharacterName(), new List<string> {specialOfferToDisplay.m_SpecialOfferBalancingData.NameId});
                        }
                        else
                        {
                            this.ShowSpecialOfferPopup(onLastSpecialOfferClosed, specialOfferToDisplay, specialOfferDataKey);

                            // Log shown
                            DIContainer.GetAnalyticsSystem().LogEventWithParameters(specialOfferToDisplay.m_SpecialOfferBalancingData.NameId + "_shown",
                                                                                    DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(new Dictionary<string, string>
                                                                                    {
                                                                                        {"opened_manually", "false"}
                                                                                    }));
                        }
                    }
                    else
                    {
                        // Skipped offers recurse immediately so the chain keeps moving without a
                        // popup.
                        this.DisplayNextSpecialOffer(onLastSpecialOfferClosed);
                    }
                }
            });
    }

    /// <summary>
    /// Closing the popup always continues the chain through DisplayNextSpecialOffer with the
    /// current index, even when this public method is called directly. The key is recorded as
    /// displayed only inside the AddUiState callback and only if it is not null or empty, so a show
    /// without a key does not block later automatic display.
    /// </summary>
    public void ShowSpecialOfferPopup(Action onSpecialOfferPopupClosed, SpecialOfferBundleData specialOfferToDisplay, string specialOfferDataKeyToSave = null)
    {
        this.m_specialOfferPopupUiScene.Initialize(specialOfferToDisplay, () => { this.DisplayNextSpecialOffer(onSpecialOfferPopupClosed); });
        this.m_uiRoot.AddUiState("Popup_SpecialOffer", () =>
        {
            if (!string.IsNullOrEmpty(specialOfferDataKeyToSave))
            {
                this.AddDisplayedSpecialOffer(specialOfferDataKeyToSave);
            }

            ControllerContainer.UiStack.AddUiStateToStack("Popup_SpecialOffer", this.m_specialOfferPopupUiScene.CloseSpecialOfferPopup);
        });
    }

    /// <summary>
    /// Coroutine that computes the end time once: a positive DisplayEndTimestamp wins; otherwise it
    /// is the activation time plus DurationInMinutes. With neither, the end time stays 0 and the
    /// callback runs on the first step. Example: activation at T with 60 minutes gives T+3600, and
    /// at T+3590 the text shows 10 seconds. The difference is read as seconds.
    /// </summary>
    public IEnumerator DisplayOfferTimer(SpecialOfferBundleData specialOfferBundleData, TextMeshProUGUI timerText, Action onTimerRunOutCallback)
    {
        long specialOfferEndTimestamp = 0;

        if (specialOfferBundleData.m_SpecialOfferBalancingData.DisplayEndTimestamp > 0)
        {
            specialOfferEndTimestamp = specialOfferBundleData.m_SpecialOfferBalancingData.DisplayEndTimestamp;
        }
        else if (specialOfferBundleData.m_SpecialOfferData != null)
        {
            DateTime offerEndDateTime = DIContainer.TimingService.GetDateTimeFromTimestamp(specialOfferBundleData.m_SpecialOfferData.OfferActivationTimeStamp);

            offerEndDateTime = offerEndDateTime.AddMinutes(specialOfferBundleData.m_SpecialOfferBalancingData.DurationInMinutes);
            specialOfferEndTimestamp = DIContainer.TimingService.GetTimestamp(offerEndDateTime);
        }

        while (true)
        {
            if (specialOfferEndTimestamp > DIContainer.TimingService.GetCurrentTimestamp())
            {
                TimeSpan timeSpanLeft = TimeSpan.FromSeconds(specialOfferEndTimestamp - DIContainer.TimingService.GetCurrentTimestamp());
                timerText.text = DIContainer.FormattingHelper.FormatTimeSpanToString(timeSpanLeft);

                // Yields null so the coroutine resumes next frame and the text updates every frame
                // until the end time.
                yield return null;
            }
            else
            {
                if (onTimerRunOutCallback != null)
                {
                    onTimerRunOutCallback();
                }

                yield break;
            }
        }
    }
}
