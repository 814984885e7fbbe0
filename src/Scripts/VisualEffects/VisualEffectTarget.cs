public enum VisualEffectTarget
{
	Target,
	Self
}
