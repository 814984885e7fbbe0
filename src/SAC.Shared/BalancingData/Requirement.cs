using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class Requirement
	{
		public RequirementType RequirementType { get; set; }
		public string RequirementValue { get; set; }
	}
}
