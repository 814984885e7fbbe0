public enum SkillUIState
{
	Active,
	Passive,
	Spirits
}
