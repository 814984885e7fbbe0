namespace SAC.Shared.Models
{
	public class SpecialOfferData
	{
		public string Character { get; set; }
		public long OfferActivationTimeStamp { get; set; }
	}
}
