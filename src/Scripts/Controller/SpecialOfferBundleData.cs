using SAC.Shared.BalancingData;
using SAC.Shared.Models;

public class SpecialOfferBundleData
{
	public SpecialOfferBalancingData m_SpecialOfferBalancingData;
	public SpecialOfferData m_SpecialOfferData;
	public bool m_HasToBeActivatedOnTheServer;
	public PurchasableUnit m_OriginalPurchasableUnit;
	public PurchasableUnit m_SalePurchasableUnit;

	public PurchasableUnitBalancingData PurchasableUnitBalancingData
	{
		get
		{
			PurchasableUnitBalancingData purchasableUnitBalancingData;
			DIContainer.BalancingProvider.TryGetBalancingData(m_SpecialOfferBalancingData.NameId, out purchasableUnitBalancingData);
			return purchasableUnitBalancingData;
		}
	}
}
