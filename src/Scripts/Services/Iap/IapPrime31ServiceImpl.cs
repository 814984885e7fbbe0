/*
 * Implements IIapService on top of the Prime31 IAP plugin. It turns plugin products into
 * PurchasableUnit objects and reports purchase results as bools. RequestProductData checks
 * connectivity first; with no connection, it hands a retry closure to the server error handler,
 * which reruns the whole request, including the connectivity check. A failed consumable purchase
 * whose error reports the item as already owned triggers a GoogleIAB consume of that product. The
 * caller still receives false for that attempt.
 */
using System;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using Prime31;
using SAC.Shared.DTO;

public class IapPrime31ServiceImpl : IIapService
{
    private ILogger m_logger;

    public IapPrime31ServiceImpl(ILogger logger)
    {
        m_logger = logger;
    }

    #region IIapService implementation

    public void Init(string androidPublicKey)
    {
        IAP.init(androidPublicKey);
        m_logger.Log(GetType(), "Initialized with android public key: " + androidPublicKey);
    }

    public void RequestProductData(string[] unitIdents, Action<List<PurchasableUnit>> requestCallback)
    {
        // A null callback returns silently; null or empty ids call back with null rather than an
        // empty list.
        if (unitIdents == null || unitIdents.Length == 0 || requestCallback == null)
        {
            if (requestCallback != null)
            {
                requestCallback(null);
            }
            return;
        }

        DIContainer.InternetConnectionChecker.CheckInternetConnection(delegate (bool available)
        {
            if (available)
            {
                // The same id array is passed twice, as the plugin's two product-id arguments.
                IAP.requestProductData(unitIdents, unitIdents, delegate (List<IAPProduct> response)
                {
                    requestCallback(ConvertPurchasableUnits(response));
                });
            }
            else
            {
                ControllerContainer.ServerErrorHandler.HandleTimeoutError<BaseRequestDTO>(delegate (object callbackObject)
                {
                    // The retry calls this method again with the same arguments, so it repeats the
                    // connection check until the request can go out.
                    RequestProductData(unitIdents, requestCallback);
                });
            }
        });
    }

    private List<PurchasableUnit> ConvertPurchasableUnits(List<IAPProduct> purchasableUnits)
    {
        List<PurchasableUnit> productList = new List<PurchasableUnit>();

        // A null plugin response yields an empty list, never null, and logs an error.
        if (purchasableUnits == null)
        {
            m_logger.Error(GetType(), "ConvertPurchasableUnits: purchasableUnits is null");
            return productList;
        }

        // Output keeps the plugin's order, with null products dropped.
        foreach (var productIAP in purchasableUnits)
        {
			
            if (productIAP == null)
            {
                continue;
            }
				
            productList.Add(new PurchasableUnit()
            {
                CurrencyCode = productIAP.currencyCode,
                Description = productIAP.description,
                Price = productIAP.price,
                ProductId = productIAP.productId,
                Title = productIAP.title
            });

            DebugLog.Log(GetType(), "Got Product by Prime:     currencyCode: " + productIAP.currencyCode + "  description: " + productIAP.description + "  price: " + productIAP.price + "  productId: " + productIAP.productId + "  title: " + productIAP.title);
        }

        return productList;
    }

    public void PurchaseConsumableProduct(string productId, Action<bool> requestCallback)
    {
        IAP.purchaseConsumableProduct(productId, delegate (bool didSucceed, string error)
        {
            m_logger.Log(GetType(), "Purchasing consumable product '" + productId + "' result: " + didSucceed);

            if (!didSucceed)
            {
                m_logger.Log(GetType(), "Purchase error: " + error);

                // Detected by matching text in the error string from the store.
                if (error.Contains("response: 7:Item Already Owned"))
                {
                    //This means the item has been purchased before but not consumed. The user must consume the item manually before they can purchase it again.
                    DebugLog.Log(GetType(), "Consuming item again, because previous purchase was not consumed correctly.");
                    // Consumes the owned item so a later purchase of the same product can go
                    // through; this attempt is still reported as failed.
                    GoogleIAB.consumeProduct(productId);
                }
            }

            if (requestCallback != null)
            {
                requestCallback(didSucceed);
            }
        });
    }

    public void PurchaseNonconsumableProduct(string productId, Action<bool> requestCallback)
    {
        IAP.purchaseNonconsumableProduct(productId, delegate (bool didSucceed, string error)
        {
            m_logger.Log(GetType(), "Purchasing non consumable product '" + productId + "' result: " + didSucceed);

            if (!didSucceed)
            {
                m_logger.Log(GetType(), "Purchase error: " + error);
            }

            if (requestCallback != null)
            {
                requestCallback(didSucceed);
            }
        });
    }

    public void RestoreCompletedTransactions(Action<string> requestCallback)
    {
        // Forwards each product id the plugin reports as restored to the caller.
        IAP.restoreCompletedTransactions(delegate (string productId)
        {
            m_logger.Log(GetType(), "Restored purchased product: " + productId);

            if (requestCallback != null)
            {
                requestCallback(productId);
            }
        });
    }
    #endregion
}
