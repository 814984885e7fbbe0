using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class MissionBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public MissionType MissionType { get; set; }
		public MissionObjectiveType Objective { get; set; }
		public int ObjectiveAmount { get; set; }
		public string Description { get; set; }
		public string Icon { get; set; }
		public string FollowUp { get; set; }
		public string RewardChestId { get; set; }
		public string GCAchievementIdent { get; set; }
		public string GPAchievementIdent { get; set; }
	}
}
