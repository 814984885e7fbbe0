using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public class InventoryData
	{
		public string Id { get; set; }
		public int Name { get; set; }
		public int Type { get; set; }
		public int Subtype { get; set; }
		public int Value { get; set; }
		public int FusionXp { get; set; }
		public int WeaponSkill { get; set; }

		public bool IsEquipment()
		{
			switch ((InventoryType)Type)
			{
				case InventoryType.Hands:
				case InventoryType.Armor:
				case InventoryType.Jewelry:
				case InventoryType.Equipment:
				case InventoryType.OffHand:
				case InventoryType.HELMET:
				case InventoryType.TALISMAN:
					return true;
				default:
					return false;
			}
		}

		private bool IsSkillOrSpirit()
		{
			switch ((InventoryType)Type)
			{
				case InventoryType.Skill:
				case InventoryType.PLAYERSKILL:
				case InventoryType.Spirit:
				case InventoryType.SpiritSkill:
					return true;
				default:
					return false;
			}
		}

		public bool IsStackable()
		{
			return !IsEquipment() && !IsSkillOrSpirit();
		}

		public bool IsDisplayedInInventory()
		{
			switch ((InventoryType)Type)
			{
				case InventoryType.Consumable:
				case InventoryType.Resources:
				case InventoryType.Resource:
				case InventoryType.UpgradeItem:
					return true;
				default:
					return IsEquipment();
			}
		}
	}
}
