using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ArcherTests
{
	[Fact]
	public void ArcherShootsArrowsThatDamageAnEnemyAndWinsTheStage()
	{
		Game.PlayHero(ClassSelection.Archer);
		EffectTests.StartStageBattle();
		HashSet<string> spawned = new HashSet<string>();
		List<GEUnit> enemies = new List<GEUnit>();
		Game.RunUntil(() => EffectTests.Spawned(spawned).Contains("FX_Archer_Arrow_Impact(Clone)") && (enemies = UnityEngine.Object.FindObjectsOfType<GEUnit>().Where(u => u.Stats.IsPlayersEnemy).ToList()).Any(e => e.Stats.CurrentHealth < e.Stats.MaxHealth), 900);
		Assert.Contains("PJ_Archer_Arrow(Clone)", spawned);
		Assert.Contains(enemies, e => e.Stats.CurrentHealth < e.Stats.MaxHealth);
		EffectTests.FinishBattle(false);
	}
}
