public enum VisualEffectScale
{
	Original,
	Custom,
	Target
}
