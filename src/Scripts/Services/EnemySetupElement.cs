/*
 * Holds an enemy's unit name and level, both filled in by the constructor.
 */
using SAC.Shared.Enums;

public class EnemySetupElement
{
	public string         m_UnitName;
	public int            m_UnitLevel;

	public EnemySetupElement(
		string        unitName,
		int           unitLevel )
	{
		m_UnitName = unitName;
		m_UnitLevel = unitLevel;
	}
}
