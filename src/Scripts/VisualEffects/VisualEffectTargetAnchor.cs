public enum VisualEffectTargetAnchor
{
	AboveHead,
	Body,
	BodyRoot
}
