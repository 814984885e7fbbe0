public enum UnitState
{
	None,
	Undefined = None,
	Idle,
	MoveForward,
	MoveBackward,
	MeleeAttack,
	RangeAttack,
	UseSkill,
	UseSkillWithMotion,
	ChangeLane
}
