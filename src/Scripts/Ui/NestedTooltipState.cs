public enum NestedTooltipState
{
	CrystalLocation,
	RuneRecipe
}
