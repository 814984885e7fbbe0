namespace SAC.Shared.Models
{
	public class CharacterLevelData
	{
		public int Level { get; set; }
		public int Experience { get; set; }
		public int ChampionExperience { get; set; }
	}
}
