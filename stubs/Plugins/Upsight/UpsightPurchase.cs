// Stand-in for the Upsight SDK's UpsightPurchase: a purchase offered by a billboard.
public class UpsightPurchase
{
	public string productIdentifier { get; set; }
}
