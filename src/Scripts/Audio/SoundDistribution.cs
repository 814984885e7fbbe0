public enum SoundDistribution
{
	Music,
	Loop,
	Oneshot
}
