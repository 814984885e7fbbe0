public enum AdditionalInventorySlotState
{
	None,
	Unselected,
	Blocked,
	Selected,
	Locked,
	Add,
	Deduct
}
