public enum ProgressType
{
	Progress,
	Fade
}
