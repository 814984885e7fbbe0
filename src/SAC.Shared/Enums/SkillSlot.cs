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
		WeaponSkill,
		Slot1 = Skill1,
		Slot2 = Skill2,
		Slot3 = Skill3,
		Slot4 = Ultimate,
		SkillSlot1 = Skill1,
		SkillSlot2 = Skill2,
		SkillSlot3 = Skill3,
		UltimateSlot = Ultimate,
		SkillActive1 = Skill1,
		SkillActive2 = Skill2,
		SkillActive3 = Skill3,
		SkillActive0 = Ultimate,
		SELECTION_01 = Skill1,
		SELECTION_02 = Skill2,
		SELECTION_03 = Skill3,
		ULTIMATE = Ultimate
	}
}
