using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class StoryBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string DialogNameId { get; set; }
		public int DialogOrderNumber { get; set; }
		public int DialogStepPosition { get; set; }
		public DialogPositionType ScreenPosition { get; set; }
		public string IconName { get; set; }
		public string CharacterLocaId { get; set; }
		public string DialogTextLocaId { get; set; }
	}
}
