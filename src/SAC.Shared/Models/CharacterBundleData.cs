namespace SAC.Shared.Models
{
	public class CharacterBundleData
	{
	}
}
