using UnityEngine;

public class SimpleBalancing : MonoBehaviour
{
	public float m_LaneSize = 2f;

	[SerializeField]
	private int m_maxEnemyValueOnBattlefield = 6;

	[SerializeField]
	private float m_spawnLine = 12f;

	[SerializeField]
	private float m_timeToSpawn = 2f;

	[SerializeField]
	private float m_battleXOffset = 0.1f;

	[SerializeField]
	private float m_combatTextQueueDelay = 0.3f;

	[SerializeField]
	private float m_walkToRunDistance = 4f;

	[SerializeField]
	private float m_meleeAttackTolerance = 0.5f;

	public int MaxEnemyValueOnBattlefield { get { return m_maxEnemyValueOnBattlefield; } }

	public float SpawnLine { get { return m_spawnLine; } }

	public float TimeToSpawn { get { return m_timeToSpawn; } }

	public float BattleXOffset { get { return m_battleXOffset; } }

	public float CombatTextQueueDelay { get { return m_combatTextQueueDelay; } }

	public float WalkToRunDistance { get { return m_walkToRunDistance; } }

	public float MeleeMovmentDistance(GEUnit source, GEUnit target)
	{
		return (source.Stats.SizeOnLane + target.Stats.SizeOnLane) * 0.5f * m_LaneSize;
	}

	public float MeleeAttackRange(GEUnit source, GEUnit target)
	{
		return MeleeMovmentDistance(source, target) + m_meleeAttackTolerance;
	}

	public string GetSettingsNameForNotificationType(SacLocalNotificationType notificationType)
	{
		return "SettingsNotification" + notificationType;
	}
}
