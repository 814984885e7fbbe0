using SAC.Shared.Enums;

public static class InventoryTypes
{
	public const int SKILL = (int)InventoryType.Skill;
}
