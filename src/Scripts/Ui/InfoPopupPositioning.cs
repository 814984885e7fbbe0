public enum InfoPopupPositioning
{
	LeftRight,
	BottomLeft_BottomRight,
	Mid
}
