namespace SAC.Shared.Enums
{
	public enum ChapterDifficulty
	{
		Normal,
		Veteran,
		Elite,
		Boss,
		Epic,
		None,
		Hard,
		VeryHard,
		Easy,
		TUTORIAL,
		NORMAL = Normal,
		VETERAN = Veteran,
		ELITE = Elite
	}
}
