namespace SAC.Shared.Enums
{
	public enum SkillSlot
	{
		Skill1,
		Skill2,
		Skill3,
		Ultimate,
		NonSpirit,
		Combo,
		Skill5,
		MeleeBaseAttack,
		SkillActive1,
		SkillActive2,
		SkillActive3,
		SkillActive0,
		SELECTION_01,
		SELECTION_02,
		SELECTION_03,
		Slot1,
		Slot2,
		Slot3,
		WeaponSkill,
		UltimateSlot,
		SkillSlot1,
		SkillSlot2,
		SkillSlot3,
		Slot4,
		ULTIMATE = Ultimate
	}
}
