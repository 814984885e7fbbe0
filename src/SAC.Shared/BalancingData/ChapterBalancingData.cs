namespace SAC.Shared.BalancingData
{
	public class ChapterBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string LocaId { get; set; }
		public int MaptileId { get; set; }
	}
}
