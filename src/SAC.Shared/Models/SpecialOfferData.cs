namespace SAC.Shared.Models
{
	public class SpecialOfferData
	{
	}
}
