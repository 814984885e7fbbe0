using System.Collections.Generic;

public interface IAoeSkillWithTargetPoint
{
	List<GEUnit> GetAoeEnemyTargets();

	List<GEUnit> GetAoePlayerTargets();
}
