namespace SAC.Shared.Models
{
	public class CharacterBundleData
	{
		public string AccountId { get; set; }
		public string PlayerName { get; set; }
		public CharacterData Character { get; set; }
		public byte[] InventoryBlob { get; set; }
	}
}
