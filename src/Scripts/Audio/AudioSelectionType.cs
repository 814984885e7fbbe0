public enum AudioSelectionType
{
	Weighted,
	Random,
	Cycle
}
