/*
 * Runs a Google Play real-money purchase from the store request to backend verification, and
 * caches store product info. HandleInAppPurchase keeps the unit and the success callback in
 * fields, shows a spinner, subscribes to the Google purchase-succeeded event and, once a
 * connection is confirmed, asks the IAP service to buy. The event handler builds
 * PurchaseAnalyticsData from the receipt and the stored unit. TryToPerformAnInAppPurchase checks
 * that data and sends it to the backend, and OnInAppPurchaseRespone applies the returned account
 * data before calling the stored callback. A second purchase started before the first finishes
 * replaces both fields. Separately, product ids are registered with null placeholders and
 * requested, and a miss in GetPurchasableUnit re-requests pending ids only after more than 60
 * seconds.
 */
using System;
using System.Collections.Generic;
using Chimera.UI;
using Prime31;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Shop;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public class InAppPurchaseController
{
    /// <summary>
    /// Measured in seconds and compared with the time since m_lastProductInfoRequest in
    /// SendNewRequestIfNecessary.
    /// </summary>
    private const float ProductInfoRequestTimeout = 60f;

    /// <summary>
    /// Keys are product ids. A null value means the id has been registered or requested but no
    /// store info has arrived yet.
    /// </summary>
    private Dictionary<string, PurchasableUnit> m_purchasableUnits = new Dictionary<string, PurchasableUnit>();

    /// <summary>
    /// Keeps its default value until the first request is sent.
    /// </summary>
    private DateTime m_lastProductInfoRequest;
    /// <summary>
    /// Set by each HandleInAppPurchase call and read later by the receipt handler and
    /// TryToPerformAnInAppPurchase.
    /// </summary>
    private PurchasableUnit m_purchasableUnit;
    private Action<PurchaseAnalyticsData> m_onSuccesfulIAPCallback;

    public void HandleInAppPurchase(PurchasableUnit purchasableUnit, Action<PurchaseAnalyticsData> onSuccessfulIAPCallback)
    {
        if (purchasableUnit == null)
        {
            DebugLog.Error(GetType(), "PurchasableUnit is null!");
            return;
        }

        m_purchasableUnit = purchasableUnit;
        m_onSuccesfulIAPCallback = onSuccessfulIAPCallback;

        if (m_uiRoot != null)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }

        DebugLog.Log(GetType(), "Try to buy real money shop offer: " + purchasableUnit.ProductId);

        //Subscribe to inapp-purchase-receipt-event from android way of purchasing
        GoogleIABManager.purchaseSucceededEvent -= HandleSuccessfulInAppPurchaseAndroid;
        // Removing the handler before adding it keeps a single subscription when this method is
        // called again, including through the offline retry below.
        GoogleIABManager.purchaseSucceededEvent += HandleSuccessfulInAppPurchaseAndroid;

        DIContainer.InternetConnectionChecker.CheckInternetConnection(available =>
        {
            if (available)
            {
                // The receipt does not come through this callback; it arrives through
                // purchaseSucceededEvent, subscribed above.
                DIContainer.IapService.PurchaseConsumableProduct(purchasableUnit.ProductId, InAppPurchaseCallback);
            }
            else
            {
                // When offline, the timeout handler receives a retry that re-enters this method
                // with the same unit and callback.
                ControllerContainer.ServerErrorHandler.HandleTimeoutError<BaseRequestDTO>(callbackObject => { HandleInAppPurchase(purchasableUnit, onSuccessfulIAPCallback); });
            }
        });
    }

    private void InAppPurchaseCallback(bool succeeded)
    {
        if (!succeeded)
        {
            // Only the failure path hides the spinner here. On success it stays visible until the
            // backend response arrives.
            m_root.HideLoadingSpinner();
            DebugLog.Log(GetType(), "Did not buy real money shop offer!");
            DIContainer.PopupService.DisplayNotificationPopup("txt_iap_not_available_try_again_error", null);
        }
        else
        {
            DebugLog.Log(GetType(), "Successfully bought a real money shop offer!");
        }
    }

    //callback for successfull inapp-purchase for android; will send the receipt to sac-backend for verification
    private void HandleSuccessfulInAppPurchaseAndroid(GooglePurchase purchase)
    {
        // Unsubscribes first, so each subscription handles exactly one receipt, including on the
        // early-return paths below.
        GoogleIABManager.purchaseSucceededEvent -= HandleSuccessfulInAppPurchaseAndroid;
        if (purchase == null)
        {
            DebugLog.Error(GetType(), "Got null transaction data from realmoney purchase!");
            m_root.HideLoadingSpinner();
            return;
        }

        if (m_purchasableUnit == null)
        {
            DebugLog.Error(GetType(), "Neccessary product infos are null!");
            m_root.HideLoadingSpinner();
            return;
        }
        DebugLog.Log(GetType(), purchase.signature);
        // The purchase token and the original JSON appear in the log only as placeholder text.
        DebugLog.Log(GetType(),
            string.Format(
                "Got transaction Data: originalJson: {0}, product id: {1}, purchase Token: {2}, currency code:{3}, price: {4}, orderId: {5}, signature: {6}, purchasestate {7}",
                "<redacted>",
                purchase.productId, 
                "<redacted>", 
                m_purchasableUnit.CurrencyCode, 
                m_purchasableUnit.Price, 
                purchase.orderId,
                purchase.signature,
                purchase.purchaseState)
        );

        // RealAmount starts at -1 and stays there if the stored price string does not parse. For
        // example, "4.99" can become 4.99 depending on culture, while a price carrying a currency
        // symbol fails to parse.
        PurchaseAnalyticsData purchaseData = new PurchaseAnalyticsData()
        {
            OriginalJson = purchase.originalJson,
            Signature = purchase.signature,
            ProductId = purchase.productId,
            TransactionId = purchase.orderId,
            RealCurrency = m_purchasableUnit.CurrencyCode,
            RealAmount = -1,
            PaymentPlatform = PaymentPlatform.GooglePlayStore,
            PurchaseState = (int)purchase.purchaseState
        };

        double result;

        if (Double.TryParse(m_purchasableUnit.Price, out result))
            purchaseData.RealAmount = result;

        TryToPerformAnInAppPurchase(purchaseData);
    }

    private void TryToPerformAnInAppPurchase(PurchaseAnalyticsData purchaseData)
    {
        // A receipt missing its signature, order id or original JSON is never sent to the backend;
        // the player gets a failure popup instead.
        if (
            String.IsNullOrEmpty(purchaseData.Signature) ||
            String.IsNullOrEmpty(purchaseData.TransactionId) ||
            String.IsNullOrEmpty(purchaseData.OriginalJson))
        {
            m_root.HideLoadingSpinner();
            DIContainer.PopupService.DisplayNotificationPopup("popup_notification_txt_inapppurchase_failed", null);

        }
        else
        {
            Dictionary<string, string> analyticsMessage = DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(
                new Dictionary<string, string>()
                {
                    {"PaymentPlatform", "Google"},
                    {"ProductId", m_purchasableUnit.ProductId}
                });
            // This event is logged before the backend call, so it records only that the local
            // receipt check passed.
            DIContainer.GetAnalyticsSystem().LogEventWithParameters("IAPVerificationSuccessful", analyticsMessage);

            // purchaseData is captured by the lambda so the response handler can pass it on to the
            // success callback.
            DIContainer.SACWebClient.InAppPurchase(response => OnInAppPurchaseRespone(response, purchaseData), m_root.Character.GetCharacterName(), purchaseData);
        }
    }

    private void OnInAppPurchaseRespone(InAppPurchaseResponseDto response, PurchaseAnalyticsData purchaseData)
    {
        // The spinner is hidden for every response, including null and non-success results, which
        // otherwise do nothing further.
        m_root.HideLoadingSpinner();
        if (response != null)
        {
            if (response.Result == RESTResultEnum.InAppPurchaseSuccesful)
            {
                // The inventory is reloaded through ReceiveInitialUpdate only when the response
                // carries an inventory blob.
                List<InventoryData> inventory = response.InventoryBlob != null ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;

                if (inventory != null)
                    m_root.Inventory.ReceiveInitialUpdate(inventory);

                if (response.Character != null)
                    m_root.Character.UpdateCharacterData(response.Character);

                if (response.VipData != null)
                    ControllerContainer.Account.m_PlayerVipData = response.VipData;

                if (response.PurchaseEvents != null)
                {
                    ControllerContainer.Account.m_PurchaseEventData = response.PurchaseEvents;
                }

                if (response.SpecialOffers != null)
                    ControllerContainer.Account.m_SpecialOfferData = response.SpecialOffers;

                // Unlike the fields above, the timestamp is assigned without a null or presence
                // check.
                ControllerContainer.Account.m_LastRealMoneyPurchaseTimestamp = response.LastRealMoneyPurchasedTimestamp;

                if (m_resourcesUiElement != null)
                    m_resourcesUiElement.RefreshResourceBar();

                // Buying a special offer sets ForceUpdate on the message data.
                if (purchaseData != null && this.IsSpecialOffer(purchaseData.ProductId))
                    ControllerContainer.MessageData.ForceUpdate = true;

                if (m_onSuccesfulIAPCallback != null)
                {
                    m_onSuccesfulIAPCallback(purchaseData);
                }
            }
        }
    }

    public string GetCorrectProductId(PurchasableUnitBalancingData balancing)
    {
        // Android uses the Play Store ids; every other platform uses the plain ProductId.
        return Application.platform == RuntimePlatform.Android ? balancing.PlayStoreProductId : balancing.ProductId;
    }

    public string GetCorrectDiscountProductId(PurchasableUnitBalancingData balancing)
    {
        return Application.platform == RuntimePlatform.Android ? balancing.PlayStoreDiscountProductId : balancing.DiscountProductId;
    }

    /// <summary>
    /// Compares only against discount product ids, and the first balancing entry whose id matches
    /// decides the result.
    /// </summary>
    bool IsSpecialOffer(string productId)
    {

        // Rejecting an empty id here matters, because platforms other than iPhone and Android
        // compare against String.Empty below.
        if (string.IsNullOrEmpty(productId))
        {
            return false;
        }

        Chimera.Library.Components.Interfaces.IBalancingDataProvider<PurchasableUnitBalancingData> purchaseableUnitBalancingDataProvider =
           DIContainer.BalancingProvider.GetBalancingDataProvider<PurchasableUnitBalancingData>();

        if (purchaseableUnitBalancingDataProvider == null)
        {
            return false;
        }

        foreach (PurchasableUnitBalancingData purchaseableUnitBalancingData in purchaseableUnitBalancingDataProvider.GetBalancingDataList())
        {
            string discountProductId = String.Empty;
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    discountProductId = purchaseableUnitBalancingData.DiscountProductId;
                    break;
                case RuntimePlatform.Android:
                    discountProductId = purchaseableUnitBalancingData.PlayStoreDiscountProductId;
                    break;
            }

            if (discountProductId == productId)
                return purchaseableUnitBalancingData.IsSpecialOffer;
        }

        return false;
    }

    public void LoadProductInfo(List<string> unitIdentsToRequest)
    {
        // Only ids not yet in the dictionary are requested, so ids that are already cached or
        // pending are never sent twice from here.
        List<string> unknownUnitIdents = unitIdentsToRequest.FindAll(unitIdent => !m_purchasableUnits.ContainsKey(unitIdent));

        if (unknownUnitIdents.Count == 0)
        {
            // No info request needed.
            return;
        }

        foreach (string unitIdent in unknownUnitIdents)
        {
            // Add them but leave their value (PurchasableUnit == null), so they can be requested when needed.
            m_purchasableUnits.Add(unitIdent, null);
        }

        // Placeholders are added before the request, so a later miss in GetPurchasableUnit can
        // retry them through RequestPurchasableUnits(null).
        RequestPurchasableUnits(unknownUnitIdents);
    }

    private void RequestPurchasableUnits(List<string> unitIdentsToRequest)
    {
        // A null list means "every id whose unit is still null".
        if (unitIdentsToRequest == null)
        {
            unitIdentsToRequest = new List<string>();
            foreach (KeyValuePair<string, PurchasableUnit> unitsPair in m_purchasableUnits)
            {
                if (unitsPair.Value == null)
                {
                    unitIdentsToRequest.Add(unitsPair.Key);
                }
            }
        }

        if (unitIdentsToRequest.Count == 0)
        {
            return;
        }

        DebugLog.Log(GetType(), string.Format("Sending product info request for {0} items.", unitIdentsToRequest.Count));

        DIContainer.IapService.RequestProductData(unitIdentsToRequest.ToArray(), purchaseUnits =>
        {
            DebugLog.Log(GetType(), string.Format("Got response for product info request with {0} purchasable units.", purchaseUnits != null ? purchaseUnits.Count : 0));

            if (purchaseUnits != null)
            {
                foreach (PurchasableUnit purchaseUnit in purchaseUnits)
                {
                    // Units returned for ids that were never registered are dropped.
                    if (m_purchasableUnits.ContainsKey(purchaseUnit.ProductId))
                    {
                        m_purchasableUnits[purchaseUnit.ProductId] = purchaseUnit;
                    }
                }
            }
        });
        // The time is taken when the request is sent, not when the response arrives.
        m_lastProductInfoRequest = DIContainer.TimingService.GetPresentTime();
    }

    /// <summary>
    /// Works all-or-nothing: the first id without a unit sets the list to null and returns false.
    /// For example, for ["a","b"] with only "a" cached, the result is false and null, and a
    /// re-request may be triggered.
    /// </summary>
    public bool TryGetPurchasableUnits(List<string> productIds, out List<PurchasableUnit> purchasableUnits)
    {
        purchasableUnits = new List<PurchasableUnit>();
        foreach (string productId in productIds)
        {
            PurchasableUnit purchasableUnit = GetPurchasableUnit(productId);
            if (purchasableUnit != null)
            {
                purchasableUnits.Add(purchasableUnit);
            }
            else
            {
                purchasableUnits = null;
                return false;
            }
        }
        return true;
    }

    public PurchasableUnit GetPurchasableUnit(string productId)
    {
        PurchasableUnit result;
        // A registered id whose value is still null counts as a miss.
        if (m_purchasableUnits.TryGetValue(productId, out result) && result != null)
        {
            return result;
        }

        SendNewRequestIfNecessary();
        return null;
    }

    private void SendNewRequestIfNecessary()
    {
        // The re-request happens only when more than 60 seconds have passed since the last request
        // was sent.
        if (DIContainer.TimingService.TimeSince(m_lastProductInfoRequest).TotalSeconds > ProductInfoRequestTimeout)
        {
            RequestPurchasableUnits(null);
        }
    }
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }
    private UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<UIRoot>();
        }
    }
    private ResourcesUIElement m_resourcesUiElement
    {
        get
        {
            // This property checks m_root for null, unlike m_uiRoot.
            return m_root != null ? m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(): null;
        }
    }
}
