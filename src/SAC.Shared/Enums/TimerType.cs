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
		Activity_Chest_Bronze,
		Activity_Chest_Bronze_Ad,
		Activity_Chest_Silver,
		Activity_Chest_Silver_Ad,
		Activity_Chest_Gold,
		Activity_Chest_Gold_Ad
	}
}
