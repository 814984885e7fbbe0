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
				case InventoryType.Weapon:
				case InventoryType.Equipment:
				case InventoryType.Attire:
				case InventoryType.Relic:
				case InventoryType.Accessory:
				case InventoryType.Accessories:
				case InventoryType.Boots:
				case InventoryType.Chest:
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
				case InventoryType.Skills:
				case InventoryType.ActiveSkill:
				case InventoryType.PLAYERSKILL:
				case InventoryType.Spirit:
				case InventoryType.Spirits:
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
				case InventoryType.Material:
				case InventoryType.UpgradeItem:
					return true;
				default:
					return IsEquipment();
			}
		}
	}
}
