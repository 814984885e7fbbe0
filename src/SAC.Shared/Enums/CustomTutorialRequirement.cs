namespace SAC.Shared.Enums
{
	public enum CustomTutorialRequirement
	{
		NoCustomRequirement,
		HasEnoughStaminaToPlayNormalStage,
		CanUpgradeStaminaPassive,
		CanEquipTutorialItemCorrectly,
		IsBronzeGachaFreeTryAvailable,
		HasEnoughChancesToPlayAPvPBattle,
		IsEvolveOffhandMaxEnhanced
	}
}
