namespace SAC.Shared.Enums
{
	public enum ShopCategoryType
	{
		MISCELLANOUS,
		DEALS,
		CURRENCY,
		NORMAL,
		Vendor = NORMAL,
		Currency = CURRENCY
	}
}
