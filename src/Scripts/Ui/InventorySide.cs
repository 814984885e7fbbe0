public enum InventorySide
{
	Left,
	Right
}
