using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.DTO
{
	public class EquipCharacterRequestDTO : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public Dictionary<InventorySubType, string> EquippedItems { get; set; }
		public Dictionary<SkillSlot, string> EquippedSkills { get; set; }
		public Dictionary<SpiritSlot, string> EquippedSpirits { get; set; }
	}
}
