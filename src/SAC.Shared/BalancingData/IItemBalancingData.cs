namespace SAC.Shared.BalancingData
{
	public interface IItemBalancingData
	{
		string IconName { get; }
		string LocaIdent { get; }
		int Rarity { get; }
		int SellValue { get; }
	}
}
