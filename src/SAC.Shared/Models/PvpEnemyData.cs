using System.Collections.Generic;

namespace SAC.Shared.Models
{
	public class PvpEnemyData
	{
		public KeyValuePair<string, string> LowerEnemy { get; set; }
		public KeyValuePair<string, string> HigherEnemy { get; set; }
		public KeyValuePair<string, string> HighestEnemy { get; set; }
		public CharacterBundleData LowerCharacterBundle { get; set; }
		public CharacterBundleData HigherCharacterBundle { get; set; }
		public CharacterBundleData HighestCharacterBundle { get; set; }
	}
}
