// Stand-in for Prime31's GoogleIAB (Prime31): nothing is owned, so consuming does nothing; no network.
namespace Prime31
{
	public static class GoogleIAB
	{
		public static void consumeProduct(string sku)
		{
		}
	}
}
