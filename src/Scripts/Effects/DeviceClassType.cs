public enum DeviceClassType
{
	None,
	Low,
	Mid,
	High
}
