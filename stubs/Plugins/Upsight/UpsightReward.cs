// Stand-in for the Upsight SDK's UpsightReward: a reward granted by a billboard.
public class UpsightReward
{
	public string productIdentifier { get; set; }

	public int quantity { get; set; }

	public string signatureData { get; set; }

	public string billboardScope { get; set; }
}
