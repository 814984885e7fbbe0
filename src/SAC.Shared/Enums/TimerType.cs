namespace SAC.Shared.Enums
{
	public enum TimerType
	{
		ExpeditionUpdateTimestamp,
		GachaTimerItem,
		GachaTimerGem,
		GachaTimerPromotion,
		AdGachaTimerItem,
		AdGachaTimerGem,
		AdGachaTimerPromotion,
		ConsumableMerchantRestock,
		EquipmentMerchantRestock,
		ArenaShopRestock,
		AdventureShopRestock,
		StaminaRegeneration,
		SkillPointRegeneration,
		StaminaRefillTimestamp,
		ShopLootPremiumProbTimer,
		Activity_Chest_Bronze = GachaTimerItem,
		Activity_Chest_Bronze_Ad = AdGachaTimerItem,
		Activity_Chest_Silver = GachaTimerGem,
		Activity_Chest_Silver_Ad = AdGachaTimerGem,
		Activity_Chest_Gold = GachaTimerPromotion,
		Activity_Chest_Gold_Ad = AdGachaTimerPromotion
	}
}
