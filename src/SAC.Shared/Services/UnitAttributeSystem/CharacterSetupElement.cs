using System.Collections.Generic;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace SAC.Shared.Services.UnitAttributeSystem
{
	public class CharacterSetupElement
	{
		public string m_UnitName;
		public int m_UnitLevel;
		public bool m_IsMonster;
		public Dictionary<InventorySubType, string> m_EquippedItems;
		public Dictionary<SkillSlot, string> m_EquippedSkills;
		public Dictionary<SpiritSlot, string> m_EquippedSpirits;
		public List<InventoryData> m_FullInventory;

		public CharacterSetupElement(string unitName, int unitLevel, Dictionary<InventorySubType, string> equippedItems, Dictionary<SkillSlot, string> equippedSkills, Dictionary<SpiritSlot, string> equippedSpirits, List<InventoryData> fullInventory, bool isMonster = false)
		{
			m_UnitName = unitName;
			m_UnitLevel = unitLevel;
			m_EquippedItems = equippedItems;
			m_EquippedSkills = equippedSkills;
			m_EquippedSpirits = equippedSpirits;
			m_FullInventory = fullInventory ?? new List<InventoryData>();
			m_IsMonster = isMonster;
		}
	}
}
