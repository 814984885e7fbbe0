// Stand-in for the Fyber SDK's VirtualCurrencyResponse (FyberPlugin): a virtual currency answer.
namespace FyberPlugin
{
	public class VirtualCurrencyResponse
	{
		public double DeltaOfCoins { get; set; }

		public string CurrencyId { get; set; }

		public string CurrencyName { get; set; }

		public string LatestTransactionId { get; set; }
	}
}
