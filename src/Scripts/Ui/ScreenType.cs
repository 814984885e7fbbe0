public enum ScreenType
{
	Inventory,
	BattlePreparation,
	BattleResult,
	PvPArena,
	Camp,
	Placeholder
}
