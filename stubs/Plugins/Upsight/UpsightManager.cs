// Stand-in for the Upsight SDK's UpsightManager: billboard events, never raised since no billboard shows.
using System;

public static class UpsightManager
{
	public static event Action<UpsightReward> billboardDidReceiveRewardEvent;

	public static event Action<UpsightPurchase> billboardDidReceivePurchaseEvent;
}
