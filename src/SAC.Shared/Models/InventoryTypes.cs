using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public static class InventoryTypes
	{
		public const int SKILL = (int)InventoryType.Skill;
	}
}
