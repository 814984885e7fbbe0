/*
 * Plain holder for a store product's id, title, price, description and currency code, filled from
 * the IAP plugin's product data. ToString formats all five fields for logging.
 */
using System;

public class PurchasableUnit
{
    #region public properties

    public String ProductId { get; set; }
    public String Title { get; set; }
    public String Price { get; set; }
    public String Description { get; set; }
    public String CurrencyCode { get; set; }

    #endregion

    public override string ToString()
    {
        return string.Format("IAPProduct: productId: {0}, title: {1}, price: {2}, description: {3}, priceCurrencyCode: {4}", ProductId, Title, Price, Description, CurrencyCode);
    }
}
