// Stand-in for Prime31's IAPProduct (Prime31): a store product's data.
namespace Prime31
{
	public class IAPProduct
	{
		public string productId { get; set; }

		public string title { get; set; }

		public string price { get; set; }

		public string description { get; set; }

		public string currencyCode { get; set; }
	}
}
